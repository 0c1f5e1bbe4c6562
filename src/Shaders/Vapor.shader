// Placeholder art: declares the shader and the properties the scripts set; draws nothing.
Shader "AirFight/Vapor"
{
    Properties
    {
        _Color ("Color", Color) = (1,1,1,1)
        _Seed ("Seed", Float) = 0
        _FlowSpeed ("Flow speed", Float) = 1
    }
    SubShader
    {
        Pass { Cull Off }
    }
}
