using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace MystifyScreensaver
{
    /// <summary>
    /// Evaluates the metaball field per screen pixel on the GPU. Direct3D 11 draws into a shared
    /// texture, a Direct3D 9Ex device opens the same texture through its shared handle, and its
    /// surface backs a D3DImage that WPF composes like any other image.
    /// </summary>
    internal sealed class MetaballsGpuRenderer : IDisposable
    {
        /// <summary>
        /// MetaballsAnimation passes its BlobCount of 420; the shader's blob array has this many
        /// entries, and a larger count is cut to it so the copy never runs past the buffer.
        /// </summary>
        private const int MaxBlobs = 420;

        // Three 16-byte registers of parameters come before the blob array in the cbuffer.
        private const int HeaderFloats = 12;

        /// <summary>
        /// The pixel shader repeats MetaballsAnimation.WriteFieldToPixelBuffer for one pixel and
        /// ColorHelper.FromHue for its colour, including the byte rounding and truncation, so the
        /// GPU picture matches the CPU one. Each pixel centre maps to grid coordinates such that
        /// cell (c, r) lands where the stretched CPU bitmap draws the centre of its texel.
        /// </summary>
        private static readonly string ShaderSource = @"
cbuffer Parameters : register(b0)
{
    float2 gridScale;
    float isoLevel;
    float edgeSoftness;
    float hueOffset;
    float huePerDensity;
    float blobCount;
    float unused;
    float4 background;
    float4 blobs[" + MaxBlobs + @"];
};

// Vertices 0, 1 and 2 land at (-1, 1), (3, 1) and (-1, -3): one triangle covering the target.
float4 VertexMain(uint id : SV_VertexID) : SV_Position
{
    float2 corner = float2((id << 1) & 2, id & 2);
    return float4(corner * float2(2.0, -2.0) + float2(-1.0, 1.0), 0.0, 1.0);
}

float4 PixelMain(float4 position : SV_Position) : SV_Target
{
    float2 cell = position.xy * gridScale - 0.5;
    float density = 0.0;
    for (int index = 0; index < (int)blobCount; index++)
    {
        float2 delta = cell - blobs[index].xy;
        density += blobs[index].z / (dot(delta, delta) + 1.0);
    }

    float3 back = round(background.rgb * 255.0);
    float level = (density - (isoLevel - edgeSoftness)) / edgeSoftness;
    if (level <= 0.0)
        return float4(back / 255.0, 1.0);
    level = min(level, 1.0);

    float hue = fmod(hueOffset + min(density, 4.0) * huePerDensity, 360.0);
    if (hue < 0.0)
        hue += 360.0;
    float scaled = hue / 60.0;
    float sector = fmod(floor(scaled), 6.0);
    float rising = scaled - floor(scaled);
    float falling = 1.0 - rising;
    float3 fill;
    if (sector < 1.0)
        fill = float3(1.0, rising, 0.0);
    else if (sector < 2.0)
        fill = float3(falling, 1.0, 0.0);
    else if (sector < 3.0)
        fill = float3(0.0, 1.0, rising);
    else if (sector < 4.0)
        fill = float3(0.0, falling, 1.0);
    else if (sector < 5.0)
        fill = float3(rising, 0.0, 1.0);
    else
        fill = float3(1.0, 0.0, falling);
    fill = round(fill * 255.0);

    return float4(min(floor(back + (fill - back) * level), 255.0) / 255.0, 1.0);
}
";

        // Rewritten whole on every frame, since a write-discard map starts from undefined memory.
        private readonly float[] constants = new float[HeaderFloats + MaxBlobs * 4];

        private IntPtr device;
        private IntPtr context;
        private IntPtr texture;
        private IntPtr renderTargetView;
        private IntPtr vertexShader;
        private IntPtr pixelShader;
        private IntPtr constantBuffer;
        private IntPtr direct3D9;
        private IntPtr device9;
        private IntPtr texture9;
        private IntPtr surface9;
        private D3DImage image;
        private int pixelWidth;
        private int pixelHeight;

        public ImageSource Image => image;

        // Direct3D 9Ex needs a window even for a device that only renders off screen.
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Builds the whole chain. Any failure, from a missing DLL to a failed HRESULT or a shader
        /// that does not compile, returns false; the caller then disposes this renderer, which
        /// frees whatever was made before the failure.
        /// </summary>
        public bool TryInitialize(int pixelWidth, int pixelHeight, int columns, int rows)
        {
            this.pixelWidth = pixelWidth;
            this.pixelHeight = pixelHeight;
            constants[0] = (float)columns / pixelWidth;
            constants[1] = (float)rows / pixelHeight;

            try
            {
                CreateDevice();
                IntPtr sharedHandle = CreateSharedTarget();
                vertexShader = CreateShader("VertexMain", "vs_4_0", Direct3DNative.DeviceCreateVertexShader);
                pixelShader = CreateShader("PixelMain", "ps_4_0", Direct3DNative.DeviceCreatePixelShader);
                CreateConstantBuffer();
                OpenSharedTarget(sharedHandle);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void CreateDevice()
        {
            uint[] featureLevels =
            {
                Direct3DNative.FeatureLevel11_0,
                Direct3DNative.FeatureLevel10_1,
                Direct3DNative.FeatureLevel10_0,
            };

            Direct3DNative.Check(Direct3DNative.D3D11CreateDevice(IntPtr.Zero, Direct3DNative.DriverTypeHardware,
                IntPtr.Zero, Direct3DNative.CreateDeviceBgraSupport, featureLevels, (uint)featureLevels.Length,
                Direct3DNative.Sdk11Version, out device, out _, out context), "D3D11CreateDevice");
        }

        // Creates the shared render target and its view, and returns the handle Direct3D 9 opens.
        private IntPtr CreateSharedTarget()
        {
            Direct3DNative.Texture2DDescription description = new Direct3DNative.Texture2DDescription
            {
                Width = (uint)pixelWidth,
                Height = (uint)pixelHeight,
                MipLevels = 1,
                ArraySize = 1,
                Format = Direct3DNative.FormatB8G8R8A8Unorm,
                SampleDesc = new Direct3DNative.SampleDescription { Count = 1, Quality = 0 },
                Usage = Direct3DNative.UsageDefault,
                BindFlags = Direct3DNative.BindRenderTarget | Direct3DNative.BindShaderResource,
                MiscFlags = Direct3DNative.ResourceMiscShared,
            };
            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.CreateTexture2DDelegate>(
                device, Direct3DNative.DeviceCreateTexture2D)(device, ref description, IntPtr.Zero, out texture),
                "CreateTexture2D");

            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.CreateRenderTargetViewDelegate>(
                device, Direct3DNative.DeviceCreateRenderTargetView)(device, texture, IntPtr.Zero, out renderTargetView),
                "CreateRenderTargetView");

            IntPtr resource = IntPtr.Zero;
            try
            {
                Guid resourceId = Direct3DNative.IID_IDXGIResource;
                Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.QueryInterfaceDelegate>(
                    texture, Direct3DNative.ComQueryInterface)(texture, ref resourceId, out resource),
                    "QueryInterface IDXGIResource");

                // The handle belongs to the texture and stays valid while it lives.
                Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.GetSharedHandleDelegate>(
                    resource, Direct3DNative.DxgiResourceGetSharedHandle)(resource, out IntPtr sharedHandle),
                    "GetSharedHandle");
                return sharedHandle;
            }
            finally
            {
                Direct3DNative.ReleaseCom(ref resource);
            }
        }

        // Compiles one entry point of ShaderSource and creates the shader through the given device slot.
        private IntPtr CreateShader(string entryPoint, string target, int createSlot)
        {
            byte[] source = Encoding.ASCII.GetBytes(ShaderSource);
            IntPtr code = IntPtr.Zero;
            IntPtr errors = IntPtr.Zero;
            try
            {
                Direct3DNative.Check(Direct3DNative.D3DCompile(source, new IntPtr(source.Length), "Metaballs",
                    IntPtr.Zero, IntPtr.Zero, entryPoint, target, 0, 0, out code, out errors), "D3DCompile " + entryPoint);

                IntPtr bytecode = Direct3DNative.GetComMethod<Direct3DNative.BlobAccessorDelegate>(
                    code, Direct3DNative.BlobGetBufferPointer)(code);
                IntPtr length = Direct3DNative.GetComMethod<Direct3DNative.BlobAccessorDelegate>(
                    code, Direct3DNative.BlobGetBufferSize)(code);

                Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.CreateShaderDelegate>(
                    device, createSlot)(device, bytecode, length, IntPtr.Zero, out IntPtr shader), "Create " + entryPoint);
                return shader;
            }
            finally
            {
                Direct3DNative.ReleaseCom(ref code);
                Direct3DNative.ReleaseCom(ref errors);
            }
        }

        private void CreateConstantBuffer()
        {
            Direct3DNative.BufferDescription description = new Direct3DNative.BufferDescription
            {
                ByteWidth = (uint)(constants.Length * sizeof(float)),
                Usage = Direct3DNative.UsageDynamic,
                BindFlags = Direct3DNative.BindConstantBuffer,
                CpuAccessFlags = Direct3DNative.CpuAccessWrite,
            };
            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.CreateBufferDelegate>(
                device, Direct3DNative.DeviceCreateBuffer)(device, ref description, IntPtr.Zero, out constantBuffer),
                "CreateBuffer");
        }

        // Opens the shared texture on a Direct3D 9Ex device and hands its top surface to a D3DImage.
        private void OpenSharedTarget(IntPtr sharedHandle)
        {
            Direct3DNative.Check(Direct3DNative.Direct3DCreate9Ex(Direct3DNative.D3D9SdkVersion, out direct3D9),
                "Direct3DCreate9Ex");

            IntPtr window = GetDesktopWindow();
            // The 1 by 1 back buffer is never presented; WPF reads the shared surface instead.
            Direct3DNative.PresentParameters presentParameters = new Direct3DNative.PresentParameters
            {
                BackBufferWidth = 1,
                BackBufferHeight = 1,
                SwapEffect = Direct3DNative.D3D9SwapEffectDiscard,
                DeviceWindowHandle = window,
                Windowed = 1,
                PresentationInterval = Direct3DNative.D3D9PresentIntervalImmediate,
            };
            // FpuPreserve keeps Direct3D 9 from lowering the FPU precision that .NET doubles rely on.
            uint behavior = Direct3DNative.D3D9CreateHardwareVertexProcessing | Direct3DNative.D3D9CreateMultithreaded
                            | Direct3DNative.D3D9CreateFpuPreserve;
            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.CreateDeviceExDelegate>(
                direct3D9, Direct3DNative.D3D9CreateDeviceEx)(direct3D9, Direct3DNative.D3D9AdapterDefault,
                Direct3DNative.D3D9DeviceTypeHardware, window, behavior, ref presentParameters, IntPtr.Zero, out device9),
                "CreateDeviceEx");

            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.D3D9CreateTextureDelegate>(
                device9, Direct3DNative.D3D9DeviceCreateTexture)(device9, (uint)pixelWidth, (uint)pixelHeight, 1,
                Direct3DNative.D3D9UsageRenderTarget, Direct3DNative.D3D9FormatA8R8G8B8, Direct3DNative.D3D9PoolDefault,
                out texture9, ref sharedHandle), "CreateTexture shared");

            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.GetSurfaceLevelDelegate>(
                texture9, Direct3DNative.D3D9TextureGetSurfaceLevel)(texture9, 0, out surface9), "GetSurfaceLevel");

            // The field is kept only once the back buffer is set, so Dispose never clears one that
            // was not. Software fallback keeps the image alive when WPF renders in software.
            D3DImage target = new D3DImage();
            target.Lock();
            target.SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface9, true);
            target.Unlock();
            image = target;
        }

        public void RenderFrame(double[] blobX, double[] blobY, double[] blobRadiusSquared, int count,
            double isoLevel, double edgeSoftness, double baseHue, double huePerDensity, double hueDrift,
            double backgroundRed, double backgroundGreen, double backgroundBlue)
        {
            int blobs = Math.Min(count, MaxBlobs);

            constants[2] = (float)isoLevel;
            constants[3] = (float)edgeSoftness;
            // Reduced in double, so the float hue stays precise however far the drift has run.
            constants[4] = (float)((baseHue + hueDrift) % 360.0);
            constants[5] = (float)huePerDensity;
            constants[6] = blobs;
            constants[8] = (float)backgroundRed;
            constants[9] = (float)backgroundGreen;
            constants[10] = (float)backgroundBlue;
            for (int index = 0; index < blobs; index++)
            {
                int offset = HeaderFloats + index * 4;
                constants[offset] = (float)blobX[index];
                constants[offset + 1] = (float)blobY[index];
                constants[offset + 2] = (float)blobRadiusSquared[index];
            }

            Direct3DNative.Check(Direct3DNative.GetComMethod<Direct3DNative.MapDelegate>(
                context, Direct3DNative.ContextMap)(context, constantBuffer, 0, Direct3DNative.MapWriteDiscard, 0,
                out Direct3DNative.MappedSubresource mapped), "Map");
            Marshal.Copy(constants, 0, mapped.DataPointer, constants.Length);
            Direct3DNative.GetComMethod<Direct3DNative.UnmapDelegate>(context, Direct3DNative.ContextUnmap)(
                context, constantBuffer, 0);

            // Locked from before the draw until the dirty rect is in, so WPF never copies the
            // surface half drawn.
            image.Lock();

            IntPtr buffer = constantBuffer;
            IntPtr view = renderTargetView;
            Direct3DNative.Viewport viewport = new Direct3DNative.Viewport
            {
                Width = pixelWidth,
                Height = pixelHeight,
                MaxDepth = 1.0f,
            };

            // No vertex buffer or input layout: the vertex shader builds the triangle from SV_VertexID.
            Direct3DNative.GetComMethod<Direct3DNative.SetInputLayoutDelegate>(
                context, Direct3DNative.ContextIaSetInputLayout)(context, IntPtr.Zero);
            Direct3DNative.GetComMethod<Direct3DNative.SetPrimitiveTopologyDelegate>(
                context, Direct3DNative.ContextIaSetPrimitiveTopology)(context, Direct3DNative.PrimitiveTopologyTriangleList);
            Direct3DNative.GetComMethod<Direct3DNative.SetShaderDelegate>(
                context, Direct3DNative.ContextVsSetShader)(context, vertexShader, IntPtr.Zero, 0);
            Direct3DNative.GetComMethod<Direct3DNative.SetShaderDelegate>(
                context, Direct3DNative.ContextPsSetShader)(context, pixelShader, IntPtr.Zero, 0);
            Direct3DNative.GetComMethod<Direct3DNative.SetConstantBuffersDelegate>(
                context, Direct3DNative.ContextPsSetConstantBuffers)(context, 0, 1, ref buffer);
            Direct3DNative.GetComMethod<Direct3DNative.SetRenderTargetsDelegate>(
                context, Direct3DNative.ContextOmSetRenderTargets)(context, 1, ref view, IntPtr.Zero);
            Direct3DNative.GetComMethod<Direct3DNative.SetViewportsDelegate>(
                context, Direct3DNative.ContextRsSetViewports)(context, 1, ref viewport);
            Direct3DNative.GetComMethod<Direct3DNative.DrawDelegate>(context, Direct3DNative.ContextDraw)(context, 3, 0);
            // Submits the draw so the Direct3D 9 side reads a finished surface.
            Direct3DNative.GetComMethod<Direct3DNative.FlushDelegate>(context, Direct3DNative.ContextFlush)(context);

            image.AddDirtyRect(new Int32Rect(0, 0, pixelWidth, pixelHeight));
            image.Unlock();
        }

        public void Dispose()
        {
            // WPF lets go of the surface before the objects behind it are released.
            if (image != null)
            {
                image.Lock();
                image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                image.Unlock();
                image = null;
            }

            Direct3DNative.ReleaseCom(ref surface9);
            Direct3DNative.ReleaseCom(ref texture9);
            Direct3DNative.ReleaseCom(ref device9);
            Direct3DNative.ReleaseCom(ref direct3D9);
            Direct3DNative.ReleaseCom(ref constantBuffer);
            Direct3DNative.ReleaseCom(ref pixelShader);
            Direct3DNative.ReleaseCom(ref vertexShader);
            Direct3DNative.ReleaseCom(ref renderTargetView);
            Direct3DNative.ReleaseCom(ref texture);
            Direct3DNative.ReleaseCom(ref context);
            Direct3DNative.ReleaseCom(ref device);
        }
    }
}
