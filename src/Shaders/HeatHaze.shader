// Placeholder art: declares the shader and the properties the scripts set; draws nothing.
Shader "AirFight/HeatHaze"
{
    Properties
    {
        _Noise ("Noise", 2D) = "white" {}
        _Timescale ("Timescale", Vector) = (1,1,0,0)
        _Scroll ("Scroll", Float) = 0
        _Strength ("Strength", Float) = 0
    }
    SubShader
    {
        Pass { Cull Off }
    }
}
