// The default effect: the texture at s0, its brightness pulsing with the game time.
texture Texture0;
sampler TextureSampler : register(s0) = sampler_state
{
    Texture = <Texture0>;
};

float Time <string Source = "GameTime.TotalGameTime.TotalSeconds";> = 0;

float4 PixelShaderFunction(float2 uv : TEXCOORD0) : COLOR0
{
    float4 color = tex2D(TextureSampler, uv);
    color.rgb *= 0.75 + 0.25 * sin(Time);
    return color;
}

technique Default
{
    pass Pass0
    {
        PixelShader = compile ps_2_0 PixelShaderFunction();
    }
}
