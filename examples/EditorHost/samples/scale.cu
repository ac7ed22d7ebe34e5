#define BLOCK 256

__global__ void scale(float* data, float factor, int n)
{
    int index = blockIdx.x * BLOCK + threadIdx.x;
    if (index < n)
        data[index] *= factor;
}
