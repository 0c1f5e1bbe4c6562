// Placeholder art: declares the shader and the properties the scripts set; draws nothing.
Shader "AirFight/Shock"
{
    Properties
    {
        _Color ("Color", Color) = (1,1,1,1)
    }
    SubShader
    {
        Pass { Cull Off }
    }
}
