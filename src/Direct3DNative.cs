/*
 * Declares the native Direct3D 11, Direct3D 9Ex and shader-compiler entry points, with the
 * constants, struct layouts and delegate signatures needed to call them from managed code. COM
 * methods are not imported by name: GetComMethod reads the function pointer at a fixed slot of an
 * object's vtable and wraps it in one of the delegate types declared here. Each HRESULT-returning
 * call is meant to be passed to Check, which turns a failure into an exception. ReleaseCom drops a
 * reference and clears the caller's pointer, so a second call on the same variable does nothing.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace MystifyScreensaver
{
    internal static class Direct3DNative
    {
        /// <summary>
        /// Direct3D 11 and DXGI enumeration and flag values, passed as raw uints to
        /// D3D11CreateDevice, the description structs and the context methods; flag values are bits
        /// meant to be OR-ed together.
        /// </summary>
        public const uint DriverTypeHardware = 1;
        public const uint CreateDeviceBgraSupport = 0x20;
        public const uint Sdk11Version = 7;
        public const uint FeatureLevel11_0 = 0xB000;
        public const uint FeatureLevel10_1 = 0xA100;
        public const uint FeatureLevel10_0 = 0xA000;
        public const uint FormatB8G8R8A8Unorm = 87;
        public const uint UsageDefault = 0;
        public const uint UsageDynamic = 2;
        public const uint BindRenderTarget = 0x20;
        public const uint BindShaderResource = 0x8;
        public const uint BindConstantBuffer = 0x4;
        public const uint CpuAccessWrite = 0x00010000;
        public const uint ResourceMiscShared = 0x2;
        public const uint MapWriteDiscard = 4;
        public const uint PrimitiveTopologyTriangleList = 4;

        /// <summary>
        /// Direct3D 9Ex counterparts of the values above, used with Direct3DCreate9Ex,
        /// CreateDeviceEx, CreateTexture and PresentParameters.
        /// </summary>
        public const uint D3D9SdkVersion = 32;
        public const uint D3D9AdapterDefault = 0;
        public const uint D3D9DeviceTypeHardware = 1;
        public const uint D3D9CreateHardwareVertexProcessing = 0x00000040;
        public const uint D3D9CreateMultithreaded = 0x00000004;
        public const uint D3D9CreateFpuPreserve = 0x00000002;

        public const uint D3D9UsageRenderTarget = 0x00000001;
        public const uint D3D9PoolDefault = 0;
        public const uint D3D9FormatA8R8G8B8 = 21;

        public const uint D3D9SwapEffectDiscard = 1;
        public const uint D3D9PresentIntervalImmediate = 0x80000000;

        /// <summary>
        /// Zero-based vtable slot numbers for GetComMethod. They are counted per interface, so one
        /// number means different methods on different objects: 9 is CreateRenderTargetView on the
        /// device but PSSetShader on the context. Slots 0 and 2 are the IUnknown methods every COM
        /// interface starts with.
        /// </summary>
        public const int VTableRelease = 2;
        public const int DeviceCreateBuffer = 3;
        public const int DeviceCreateTexture2D = 5;
        public const int DeviceCreateRenderTargetView = 9;
        public const int DeviceCreateVertexShader = 12;
        public const int DeviceCreatePixelShader = 15;
        public const int ContextPsSetShader = 9;
        public const int ContextVsSetShader = 11;
        public const int ContextDraw = 13;
        public const int ContextMap = 14;
        public const int ContextUnmap = 15;
        public const int ContextPsSetConstantBuffers = 16;
        public const int ContextIaSetInputLayout = 17;
        public const int ContextIaSetPrimitiveTopology = 24;
        public const int ContextOmSetRenderTargets = 33;
        public const int ContextRsSetViewports = 44;
        public const int ContextFlush = 111;
        public const int DxgiResourceGetSharedHandle = 8;
        /// <summary>
        /// Interface id passed to QueryInterface to get an object's IDXGIResource interface;
        /// DxgiResourceGetSharedHandle is a slot on that interface, not on the texture.
        /// </summary>
        public static readonly Guid IID_IDXGIResource = new Guid("035f3ab4-482e-4e50-b41f-8a7f8bd8960b");
        public const int ComQueryInterface = 0;
        public const int D3D9CreateDeviceEx = 20;
        public const int D3D9DeviceCreateTexture = 23;
        public const int D3D9TextureGetSurfaceLevel = 18;
        /// <summary>
        /// Blob accessors both take only the blob pointer, so both share BlobAccessorDelegate; the
        /// size comes back pointer-sized.
        /// </summary>
        public const int BlobGetBufferPointer = 3;
        public const int BlobGetBufferSize = 4;

        /// <summary>
        /// The pointer-sized return serves for both the buffer pointer and the buffer size of a
        /// blob.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate IntPtr BlobAccessorDelegate(
            IntPtr self
        );

        /// <summary>
        /// These structs use C#'s default sequential layout and are passed by ref to native code,
        /// so field order and types must stay exactly as declared.
        /// </summary>
        public struct BufferDescription
        {
            public uint ByteWidth;
            public uint Usage;
            public uint BindFlags;
            public uint CpuAccessFlags;
            public uint MiscFlags;
            public uint StructureByteStride;
        }

        /// <summary>
        /// In every delegate here the first parameter is the interface pointer itself, because a
        /// COM method receives its object explicitly under stdcall; an int return is an HRESULT for
        /// Check.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CreateBufferDelegate(
            IntPtr self,
            ref BufferDescription description,
            IntPtr initialData,
            out IntPtr buffer
        );

        /// <summary>
        /// fullscreenDisplayMode is an IntPtr so a null pointer can be passed instead of a
        /// display-mode struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CreateDeviceExDelegate(
            IntPtr self,
            uint adapter,
            uint deviceType,
            IntPtr focusWindow,
            uint behaviorFlags,
            ref PresentParameters presentParameters,
            IntPtr fullscreenDisplayMode,
            out IntPtr device
        );

        /// <summary>
        /// The description is an IntPtr rather than a ref struct so a null pointer can be passed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CreateRenderTargetViewDelegate(
            IntPtr self,
            IntPtr resource,
            IntPtr description,
            out IntPtr renderTargetView
        );

        /// <summary>
        /// bytecodeLength is IntPtr because the native size type is pointer-sized on both 32- and
        /// 64-bit processes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CreateShaderDelegate(
            IntPtr self,
            IntPtr bytecode,
            IntPtr bytecodeLength,
            IntPtr classLinkage,
            out IntPtr shader
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int CreateTexture2DDelegate(
            IntPtr self,
            ref Texture2DDescription description,
            IntPtr initialData,
            out IntPtr texture
        );

        /// <summary>
        /// sharedHandle is ref so a handle value can be passed in and a value written back through
        /// the same argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int D3D9CreateTextureDelegate(
            IntPtr self,
            uint width,
            uint height,
            uint levels,
            uint usage,
            uint format,
            uint pool,
            out IntPtr texture,
            ref IntPtr sharedHandle
        );

        /// <summary>
        /// Draw, Flush and the context setters return void, so there is no HRESULT to check after
        /// them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void DrawDelegate(
            IntPtr self,
            uint vertexCount,
            uint startVertexLocation
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void FlushDelegate(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int GetSharedHandleDelegate(
            IntPtr self,
            out IntPtr sharedHandle
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int GetSurfaceLevelDelegate(
            IntPtr self,
            uint level,
            out IntPtr surface
        );

        /// <summary>
        /// Map fills MappedSubresource; its DataPointer stays valid only until Unmap is called on
        /// the same resource and subresource.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int MapDelegate(
            IntPtr self,
            IntPtr resource,
            uint subresource,
            uint mapType,
            uint mapFlags,
            out MappedSubresource mapped
        );

        /// <summary>
        /// RowPitch is the byte distance between rows, which can exceed width times bytes per
        /// pixel.
        /// </summary>
        public struct MappedSubresource
        {
            public IntPtr DataPointer;
            public uint RowPitch;
            public uint DepthPitch;
        }

        /// <summary>
        /// Windowed and EnableAutoDepthStencil are int rather than bool so each marshals as a
        /// 4-byte native BOOL and keeps the later fields in place.
        /// </summary>
        public struct PresentParameters
        {
            public uint BackBufferWidth;
            public uint BackBufferHeight;
            public uint BackBufferFormat;
            public uint BackBufferCount;
            public uint MultiSampleType;
            public uint MultiSampleQuality;
            public uint SwapEffect;
            public IntPtr DeviceWindowHandle;
            public int Windowed;
            public int EnableAutoDepthStencil;
            public uint AutoDepthStencilFormat;
            public uint Flags;
            public uint FullScreenRefreshRateInHz;
            public uint PresentationInterval;
        }

        /// <summary>
        /// The Guid goes by reference so native code receives the address of the interface id.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int QueryInterfaceDelegate(
            IntPtr self,
            [In] ref Guid interfaceId,
            out IntPtr resultObject
        );

        public struct SampleDescription
        {
            public uint Count;
            public uint Quality;
        }

        /// <summary>
        /// A ref to one IntPtr stands for the start of an array; with bufferCount 1 a single local
        /// variable can serve as the array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetConstantBuffersDelegate(
            IntPtr self,
            uint startSlot,
            uint bufferCount,
            [In] ref IntPtr buffers
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetInputLayoutDelegate(IntPtr self, IntPtr inputLayout);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetPrimitiveTopologyDelegate(IntPtr self, uint topology);

        /// <summary>
        /// Same single-element array convention for render target views; depthStencilView may be a
        /// null pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetRenderTargetsDelegate(
            IntPtr self,
            uint viewCount,
            [In] ref IntPtr renderTargetViews,
            IntPtr depthStencilView
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetShaderDelegate(
            IntPtr self,
            IntPtr shader,
            IntPtr classInstances,
            uint classInstanceCount
        );

        /// <summary>
        /// Same convention: a ref to one Viewport with viewportCount 1.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void SetViewportsDelegate(
            IntPtr self,
            uint viewportCount,
            [In] ref Viewport viewport
        );

        /// <summary>
        /// SampleDesc is a nested struct, so its two uints are laid out inline between Format and
        /// Usage, as the native description expects.
        /// </summary>
        public struct Texture2DDescription
        {
            public uint Width;
            public uint Height;
            public uint MipLevels;
            public uint ArraySize;
            public uint Format;
            public SampleDescription SampleDesc;
            public uint Usage;
            public uint BindFlags;
            public uint CpuAccessFlags;
            public uint MiscFlags;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void UnmapDelegate(
            IntPtr self,
            IntPtr resource,
            uint subresource
        );

        public struct Viewport
        {
            public float TopLeftX;
            public float TopLeftY;
            public float Width;
            public float Height;
            public float MinDepth;
            public float MaxDepth;
        }

        /// <summary>
        /// featureLevels is tried in array order and the level obtained comes back in
        /// chosenFeatureLevel; device and immediateContext are separate references, each needing
        /// its own release.
        /// </summary>
        [DllImport("d3d11.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "D3D11CreateDevice", SetLastError = false)]
        public static extern int D3D11CreateDevice(
            IntPtr adapter,
            uint driverType,
            IntPtr software,
            uint flags,
            uint[] featureLevels,
            uint featureLevelCount,
            uint sdkVersion,
            out IntPtr device,
            out uint chosenFeatureLevel,
            out IntPtr immediateContext
        );

        /// <summary>
        /// Returns an HRESULT; the created object arrives through the out parameter and needs
        /// releasing.
        /// </summary>
        [DllImport("d3d9.dll", CallingConvention = CallingConvention.StdCall, EntryPoint = "Direct3DCreate9Ex", SetLastError = false)]
        public static extern int Direct3DCreate9Ex(uint sdkVersion, out IntPtr direct3D9);

        /// <summary>
        /// The source is passed as bytes with an explicit length, so no terminating zero is needed;
        /// code and errorMessages come back as blobs read with the blob accessor slots and released
        /// like other COM objects.
        /// </summary>
        [DllImport("d3dcompiler_47.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, EntryPoint = "D3DCompile", SetLastError = false)]
        public static extern int D3DCompile(
            byte[] sourceData,
            IntPtr sourceDataSize,
            [MarshalAs(UnmanagedType.LPStr)] string sourceName,
            IntPtr defines,
            IntPtr include,
            [MarshalAs(UnmanagedType.LPStr)] string entryPoint,
            [MarshalAs(UnmanagedType.LPStr)] string target,
            uint flags1,
            uint flags2,
            out IntPtr code,
            out IntPtr errorMessages
        );

        /// <summary>
        /// A negative HRESULT has its top bit set and means failure; success codes, including
        /// positive ones, pass through. The message shows the code as eight hex digits, e.g. -1
        /// becomes 0xFFFFFFFF.
        /// </summary>
        public static void Check(int hresult, string operation)
        {
            if (hresult < 0)
            {
                throw new InvalidOperationException(
                    operation + " failed with HRESULT 0x" +
                    hresult.ToString("X8"));
            }
        }

        /// <summary>
        /// The first pointer-sized word of a COM object is its vtable address; the method pointer
        /// sits vtableIndex pointers further on, e.g. index 3 in a 64-bit process is read at byte
        /// offset 24. A new delegate is built on each call.
        /// </summary>
        public static T GetComMethod<T>(
            IntPtr comObject,
            int vtableIndex) where T : Delegate
        {
            IntPtr vtable = Marshal.ReadIntPtr(comObject);
            IntPtr method = Marshal.ReadIntPtr(
                vtable,
                vtableIndex * IntPtr.Size
            );
            return Marshal.GetDelegateForFunctionPointer<T>(method);
        }

        /// <summary>
        /// Zeroing the variable after Release keeps a repeated ReleaseCom from releasing the same
        /// object twice; a zero pointer is left untouched.
        /// </summary>
        public static void ReleaseCom(ref IntPtr comObject)
        {
            if (comObject != IntPtr.Zero)
            {
                Marshal.Release(comObject);
                comObject = IntPtr.Zero;
            }
        }
    }
}
