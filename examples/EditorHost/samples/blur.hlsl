#define RADIUS 4
Texture2D source : register(t0);
SamplerState linearSampler;

struct PixelInput
{
    float4 position : SV_Position;
    float2 uv : TEXCOORD0;
    float weight : BLURWEIGHT;
};

[earlydepthstencil]
float4 main(PixelInput input) : SV_Target
{
    float4 sum = source.Sample(linearSampler, input.uv);
    return saturate(sum * input.weight);
}
