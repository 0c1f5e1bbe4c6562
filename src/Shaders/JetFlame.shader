// Placeholder art: declares the shader and the properties the scripts set; draws nothing.
Shader "AirFight/JetFlame"
{
    Properties
    {
        _MainTex ("Noise", 2D) = "white" {}
        _Tiling ("Tiling", Vector) = (1,1,0,0)
        _Scroll ("Scroll", Float) = 0
        _Diamonds ("Diamonds", Float) = 0
        _Color ("Color", Color) = (1,1,1,1)
    }
    SubShader
    {
        Pass { Cull Off }
    }
}
