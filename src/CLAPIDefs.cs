/*
 * Translates traced OpenCL function names into CL_FUNC_TYPE values and then into lists of
 * CLAPIGroup categories. A single instance is built once, when the class is first used. Its
 * constructor fills two dictionaries: one from exact API name to CL_FUNC_TYPE, and one from
 * CL_FUNC_TYPE to a uint whose bits each stand for one CLAPIGroup. Callers get the instance
 * through Instance, call ToCLAPIType on a name, and pass the result to GetCLAPIGroup to get the
 * groups. Both lookups only read the dictionaries, which nothing changes after construction, and
 * an unrecognized name ends as CL_FUNC_TYPE.Unknown and an empty group list.
 */
using System.Collections.Generic;

namespace LorbeVan.CLProfiler
{
    /// <summary>
    /// This class defines an OpenCL programming entity.
    /// </summary>
    public class CLAPIDefs
    {
        /// <summary>
        /// OpenCL API name to type
        /// </summary>
        private Dictionary<string, CL_FUNC_TYPE> openCLAPIMap = new Dictionary<string, CL_FUNC_TYPE>();

        /// <summary>
        /// Group bit mask for each call type, decoded by GetCLAPIGroup: 1 create, 2 retain, 4
        /// release, 8 query, 16 data transfer, 32 kernel, 64 other enqueue, 128 OpenGL interop, 256
        /// DirectX interop, 512 synchronization, 1024 callback, 2048 extensions, 4096 other. Every
        /// entry the constructor adds has exactly one bit set, so each type belongs to one group. A
        /// type with no entry, such as Unknown, gets no groups.
        /// </summary>
        private Dictionary<CL_FUNC_TYPE, uint> clAPIGroupMap = new Dictionary<CL_FUNC_TYPE, uint>();

        /// <summary>
        /// OpenCL API names without the platform specific exentions.
        /// </summary>
        private static string[] openCLAPIString =
        {
            "clGetPlatformIDs",
            "clGetPlatformInfo",
            "clGetDeviceIDs",
            "clGetDeviceInfo",
            "clCreateContext",
            "clCreateContextFromType",
            "clRetainContext",
            "clReleaseContext",
            "clGetContextInfo",
            "clCreateCommandQueue",
            "clRetainCommandQueue",
            "clReleaseCommandQueue",
            "clGetCommandQueueInfo",
            "clCreateBuffer",
            "clCreateSubBuffer",
            "clCreateImage2D",
            "clCreateImage3D",
            "clRetainMemObject",
            "clReleaseMemObject",
            "clGetSupportedImageFormats",
            "clGetMemObjectInfo",
            "clGetImageInfo",
            "clSetMemObjectDestructorCallback",
            "clCreateSampler",
            "clRetainSampler",
            "clReleaseSampler",
            "clGetSamplerInfo",
            "clCreateProgramWithSource",
            "clCreateProgramWithBinary",
            "clRetainProgram",
            "clReleaseProgram",
            "clBuildProgram",
            "clUnloadCompiler",
            "clGetProgramInfo",
            "clGetProgramBuildInfo",
            "clCreateKernel",
            "clCreateKernelsInProgram",
            "clRetainKernel",
            "clReleaseKernel",
            "clSetKernelArg",
            "clGetKernelInfo",
            "clGetKernelWorkGroupInfo",
            "clWaitForEvents",
            "clGetEventInfo",
            "clCreateUserEvent",
            "clRetainEvent",
            "clReleaseEvent",
            "clSetUserEventStatus",
            "clSetEventCallback",
            "clGetEventProfilingInfo",
            "clFlush",
            "clFinish",
            "clEnqueueReadBuffer",
            "clEnqueueReadBufferRect",
            "clEnqueueWriteBuffer",
            "clEnqueueWriteBufferRect",
            "clEnqueueCopyBuffer",
            "clEnqueueCopyBufferRect",
            "clEnqueueReadImage",
            "clEnqueueWriteImage",
            "clEnqueueCopyImage",
            "clEnqueueCopyImageToBuffer",
            "clEnqueueCopyBufferToImage",
            "clEnqueueMapBuffer",
            "clEnqueueMapImage",
            "clEnqueueUnmapMemObject",
            "clEnqueueNDRangeKernel",
            "clEnqueueTask",
            "clEnqueueNativeKernel",
            "clEnqueueMarker",
            "clEnqueueWaitForEvents",
            "clEnqueueBarrier",
            "clCreateFromGLBuffer",
            "clCreateFromGLTexture2D",
            "clCreateFromGLTexture3D",
            "clCreateFromGLRenderbuffer",
            "clGetGLObjectInfo",
            "clGetGLTextureInfo",
            "clEnqueueAcquireGLObjects",
            "clEnqueueReleaseGLObjects",
            "clGetGLContextInfoKHR",
            "clCreateSubDevicesEXT",
            "clRetainDeviceEXT",
            "clReleaseDeviceEXT",
            "clGetDeviceIDsFromD3D10KHR",
            "clCreateFromD3D10BufferKHR",
            "clCreateFromD3D10Texture2DKHR",
            "clCreateFromD3D10Texture3DKHR",
            "clEnqueueAcquireD3D10ObjectsKHR",
            "clEnqueueReleaseD3D10ObjectsKHR",
            "clCreateEventFromGLsyncKHR",
            "clSetCommandQueueProperty",
            "clCreateSubDevices",
            "clRetainDevice",
            "clReleaseDevice",
            "clCreateImage",
            "clCreateProgramWithBuiltInKernels",
            "clCompileProgram",
            "clLinkProgram",
            "clUnloadPlatformCompiler",
            "clGetKernelArgInfo",
            "clEnqueueFillBuffer",
            "clEnqueueFillImage",
            "clEnqueueMigrateMemObjects",
            "clEnqueueMarkerWithWaitList",
            "clEnqueueBarrierWithWaitList",
            "clGetExtensionFunctionAddressForPlatform",
            "clCreateFromGLTexture",
            "clGetExtensionFunctionAddress"
        };

        /// <summary>
        /// OpenCL API names that can be profiled.
        /// </summary>
        public static string[] OpenCLAPIString
        {
            // Hands out the shared static array itself. The constructor never reads this array, so
            // it and openCLAPIMap are kept in step by hand: a name listed here but not added in
            // the constructor still converts to CL_FUNC_TYPE.Unknown and gets no groups.
            get { return CLAPIDefs.openCLAPIString; }
        }

        /// <summary>
        /// The single instance.
        /// </summary>
        private static CLAPIDefs instance = new CLAPIDefs();

        /// <summary>
        /// A single instance of CLAPIDefs
        /// </summary>
        public static CLAPIDefs Instance
        {
            // Always the same object, created by the static field initializer no later than the
            // first use of that field, so the private constructor runs once. If the constructor
            // throws, the type initializer fails and every later use of the class throws
            // TypeInitializationException.
            get { return CLAPIDefs.instance; }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private CLAPIDefs()
        {
            // Names are matched exactly with ordinal, case-sensitive comparison, because the
            // dictionary uses the default string comparer. Dictionary.Add throws on a duplicate
            // key. Listing a name twice here would therefore make construction fail, and with it
            // every use of the class.
            openCLAPIMap.Add("clGetPlatformIDs",CL_FUNC_TYPE.clGetPlatformIDs);
            openCLAPIMap.Add("clGetPlatformInfo",CL_FUNC_TYPE.clGetPlatformInfo);
            openCLAPIMap.Add("clGetDeviceIDs",CL_FUNC_TYPE.clGetDeviceIDs);
            openCLAPIMap.Add("clGetDeviceInfo",CL_FUNC_TYPE.clGetDeviceInfo);
            openCLAPIMap.Add("clCreateContext",CL_FUNC_TYPE.clCreateContext);
            openCLAPIMap.Add("clCreateContextFromType",CL_FUNC_TYPE.clCreateContextFromType);
            openCLAPIMap.Add("clRetainContext",CL_FUNC_TYPE.clRetainContext);
            openCLAPIMap.Add("clReleaseContext",CL_FUNC_TYPE.clReleaseContext);
            openCLAPIMap.Add("clGetContextInfo",CL_FUNC_TYPE.clGetContextInfo);
            openCLAPIMap.Add("clCreateCommandQueue",CL_FUNC_TYPE.clCreateCommandQueue);
            openCLAPIMap.Add("clRetainCommandQueue",CL_FUNC_TYPE.clRetainCommandQueue);
            openCLAPIMap.Add("clReleaseCommandQueue",CL_FUNC_TYPE.clReleaseCommandQueue);
            openCLAPIMap.Add("clGetCommandQueueInfo",CL_FUNC_TYPE.clGetCommandQueueInfo);
            openCLAPIMap.Add("clCreateBuffer",CL_FUNC_TYPE.clCreateBuffer);
            openCLAPIMap.Add("clCreateSubBuffer",CL_FUNC_TYPE.clCreateSubBuffer);
            openCLAPIMap.Add("clCreateImage2D",CL_FUNC_TYPE.clCreateImage2D);
            openCLAPIMap.Add("clCreateImage3D",CL_FUNC_TYPE.clCreateImage3D);
            openCLAPIMap.Add("clRetainMemObject",CL_FUNC_TYPE.clRetainMemObject);
            openCLAPIMap.Add("clReleaseMemObject",CL_FUNC_TYPE.clReleaseMemObject);
            openCLAPIMap.Add("clGetSupportedImageFormats",CL_FUNC_TYPE.clGetSupportedImageFormats);
            openCLAPIMap.Add("clGetMemObjectInfo",CL_FUNC_TYPE.clGetMemObjectInfo);
            openCLAPIMap.Add("clGetImageInfo",CL_FUNC_TYPE.clGetImageInfo);
            openCLAPIMap.Add("clSetMemObjectDestructorCallback",CL_FUNC_TYPE.clSetMemObjectDestructorCallback);
            openCLAPIMap.Add("clCreateSampler",CL_FUNC_TYPE.clCreateSampler);
            openCLAPIMap.Add("clRetainSampler",CL_FUNC_TYPE.clRetainSampler);
            openCLAPIMap.Add("clReleaseSampler",CL_FUNC_TYPE.clReleaseSampler);
            openCLAPIMap.Add("clGetSamplerInfo",CL_FUNC_TYPE.clGetSamplerInfo);
            openCLAPIMap.Add("clCreateProgramWithSource",CL_FUNC_TYPE.clCreateProgramWithSource);
            openCLAPIMap.Add("clCreateProgramWithBinary",CL_FUNC_TYPE.clCreateProgramWithBinary);
            openCLAPIMap.Add("clRetainProgram",CL_FUNC_TYPE.clRetainProgram);
            openCLAPIMap.Add("clReleaseProgram",CL_FUNC_TYPE.clReleaseProgram);
            openCLAPIMap.Add("clBuildProgram",CL_FUNC_TYPE.clBuildProgram);
            openCLAPIMap.Add("clUnloadCompiler",CL_FUNC_TYPE.clUnloadCompiler);
            openCLAPIMap.Add("clGetProgramInfo",CL_FUNC_TYPE.clGetProgramInfo);
            openCLAPIMap.Add("clGetProgramBuildInfo",CL_FUNC_TYPE.clGetProgramBuildInfo);
            openCLAPIMap.Add("clCreateKernel",CL_FUNC_TYPE.clCreateKernel);
            openCLAPIMap.Add("clCreateKernelsInProgram",CL_FUNC_TYPE.clCreateKernelsInProgram);
            openCLAPIMap.Add("clRetainKernel",CL_FUNC_TYPE.clRetainKernel);
            openCLAPIMap.Add("clReleaseKernel",CL_FUNC_TYPE.clReleaseKernel);
            openCLAPIMap.Add("clSetKernelArg",CL_FUNC_TYPE.clSetKernelArg);
            openCLAPIMap.Add("clGetKernelInfo",CL_FUNC_TYPE.clGetKernelInfo);
            openCLAPIMap.Add("clGetKernelWorkGroupInfo",CL_FUNC_TYPE.clGetKernelWorkGroupInfo);
            openCLAPIMap.Add("clWaitForEvents",CL_FUNC_TYPE.clWaitForEvents);
            openCLAPIMap.Add("clGetEventInfo",CL_FUNC_TYPE.clGetEventInfo);
            openCLAPIMap.Add("clCreateUserEvent",CL_FUNC_TYPE.clCreateUserEvent);
            openCLAPIMap.Add("clRetainEvent",CL_FUNC_TYPE.clRetainEvent);
            openCLAPIMap.Add("clReleaseEvent",CL_FUNC_TYPE.clReleaseEvent);
            openCLAPIMap.Add("clSetUserEventStatus",CL_FUNC_TYPE.clSetUserEventStatus);
            openCLAPIMap.Add("clSetEventCallback",CL_FUNC_TYPE.clSetEventCallback);
            openCLAPIMap.Add("clGetEventProfilingInfo",CL_FUNC_TYPE.clGetEventProfilingInfo);
            openCLAPIMap.Add("clFlush",CL_FUNC_TYPE.clFlush);
            openCLAPIMap.Add("clFinish",CL_FUNC_TYPE.clFinish);
            openCLAPIMap.Add("clEnqueueReadBuffer",CL_FUNC_TYPE.clEnqueueReadBuffer);
            openCLAPIMap.Add("clEnqueueReadBufferRect",CL_FUNC_TYPE.clEnqueueReadBufferRect);
            openCLAPIMap.Add("clEnqueueWriteBuffer",CL_FUNC_TYPE.clEnqueueWriteBuffer);
            openCLAPIMap.Add("clEnqueueWriteBufferRect",CL_FUNC_TYPE.clEnqueueWriteBufferRect);
            openCLAPIMap.Add("clEnqueueCopyBuffer",CL_FUNC_TYPE.clEnqueueCopyBuffer);
            openCLAPIMap.Add("clEnqueueCopyBufferRect",CL_FUNC_TYPE.clEnqueueCopyBufferRect);
            openCLAPIMap.Add("clEnqueueReadImage",CL_FUNC_TYPE.clEnqueueReadImage);
            openCLAPIMap.Add("clEnqueueWriteImage",CL_FUNC_TYPE.clEnqueueWriteImage);
            openCLAPIMap.Add("clEnqueueCopyImage",CL_FUNC_TYPE.clEnqueueCopyImage);
            openCLAPIMap.Add("clEnqueueCopyImageToBuffer",CL_FUNC_TYPE.clEnqueueCopyImageToBuffer);
            openCLAPIMap.Add("clEnqueueCopyBufferToImage",CL_FUNC_TYPE.clEnqueueCopyBufferToImage);
            openCLAPIMap.Add("clEnqueueMapBuffer",CL_FUNC_TYPE.clEnqueueMapBuffer);
            openCLAPIMap.Add("clEnqueueMapImage",CL_FUNC_TYPE.clEnqueueMapImage);
            openCLAPIMap.Add("clEnqueueUnmapMemObject",CL_FUNC_TYPE.clEnqueueUnmapMemObject);
            openCLAPIMap.Add("clEnqueueNDRangeKernel",CL_FUNC_TYPE.clEnqueueNDRangeKernel);
            openCLAPIMap.Add("clEnqueueTask",CL_FUNC_TYPE.clEnqueueTask);
            openCLAPIMap.Add("clEnqueueNativeKernel",CL_FUNC_TYPE.clEnqueueNativeKernel);
            openCLAPIMap.Add("clEnqueueMarker",CL_FUNC_TYPE.clEnqueueMarker);
            openCLAPIMap.Add("clEnqueueWaitForEvents",CL_FUNC_TYPE.clEnqueueWaitForEvents);
            openCLAPIMap.Add("clEnqueueBarrier",CL_FUNC_TYPE.clEnqueueBarrier);
            openCLAPIMap.Add("clCreateFromGLBuffer",CL_FUNC_TYPE.clCreateFromGLBuffer);
            openCLAPIMap.Add("clCreateFromGLTexture2D",CL_FUNC_TYPE.clCreateFromGLTexture2D);
            openCLAPIMap.Add("clCreateFromGLTexture3D",CL_FUNC_TYPE.clCreateFromGLTexture3D);
            openCLAPIMap.Add("clCreateFromGLRenderbuffer",CL_FUNC_TYPE.clCreateFromGLRenderbuffer);
            openCLAPIMap.Add("clGetGLObjectInfo",CL_FUNC_TYPE.clGetGLObjectInfo);
            openCLAPIMap.Add("clGetGLTextureInfo",CL_FUNC_TYPE.clGetGLTextureInfo);
            openCLAPIMap.Add("clEnqueueAcquireGLObjects",CL_FUNC_TYPE.clEnqueueAcquireGLObjects);
            openCLAPIMap.Add("clEnqueueReleaseGLObjects",CL_FUNC_TYPE.clEnqueueReleaseGLObjects);
            openCLAPIMap.Add("clGetGLContextInfoKHR",CL_FUNC_TYPE.clGetGLContextInfoKHR);
            openCLAPIMap.Add("clCreateSubDevicesEXT",CL_FUNC_TYPE.clCreateSubDevicesEXT);
            openCLAPIMap.Add("clRetainDeviceEXT",CL_FUNC_TYPE.clRetainDeviceEXT);
            openCLAPIMap.Add("clReleaseDeviceEXT",CL_FUNC_TYPE.clReleaseDeviceEXT);
            openCLAPIMap.Add("clGetDeviceIDsFromD3D10KHR",CL_FUNC_TYPE.clGetDeviceIDsFromD3D10KHR);
            openCLAPIMap.Add("clCreateFromD3D10BufferKHR",CL_FUNC_TYPE.clCreateFromD3D10BufferKHR);
            openCLAPIMap.Add("clCreateFromD3D10Texture2DKHR",CL_FUNC_TYPE.clCreateFromD3D10Texture2DKHR);
            openCLAPIMap.Add("clCreateFromD3D10Texture3DKHR",CL_FUNC_TYPE.clCreateFromD3D10Texture3DKHR);
            openCLAPIMap.Add("clEnqueueAcquireD3D10ObjectsKHR",CL_FUNC_TYPE.clEnqueueAcquireD3D10ObjectsKHR);
            openCLAPIMap.Add("clEnqueueReleaseD3D10ObjectsKHR",CL_FUNC_TYPE.clEnqueueReleaseD3D10ObjectsKHR);
            openCLAPIMap.Add("clCreateEventFromGLsyncKHR",CL_FUNC_TYPE.clCreateEventFromGLsyncKHR);
            openCLAPIMap.Add("clSetCommandQueueProperty",CL_FUNC_TYPE.clSetCommandQueueProperty);
            openCLAPIMap.Add("clCreateSubDevices",CL_FUNC_TYPE.clCreateSubDevices);
            openCLAPIMap.Add("clRetainDevice",CL_FUNC_TYPE.clRetainDevice);
            openCLAPIMap.Add("clReleaseDevice",CL_FUNC_TYPE.clReleaseDevice);
            openCLAPIMap.Add("clCreateImage",CL_FUNC_TYPE.clCreateImage);
            openCLAPIMap.Add("clCreateProgramWithBuiltInKernels",CL_FUNC_TYPE.clCreateProgramWithBuiltInKernels);
            openCLAPIMap.Add("clCompileProgram",CL_FUNC_TYPE.clCompileProgram);
            openCLAPIMap.Add("clLinkProgram",CL_FUNC_TYPE.clLinkProgram);
            openCLAPIMap.Add("clUnloadPlatformCompiler",CL_FUNC_TYPE.clUnloadPlatformCompiler);
            openCLAPIMap.Add("clGetKernelArgInfo",CL_FUNC_TYPE.clGetKernelArgInfo);
            openCLAPIMap.Add("clEnqueueFillBuffer",CL_FUNC_TYPE.clEnqueueFillBuffer);
            openCLAPIMap.Add("clEnqueueFillImage",CL_FUNC_TYPE.clEnqueueFillImage);
            openCLAPIMap.Add("clEnqueueMigrateMemObjects",CL_FUNC_TYPE.clEnqueueMigrateMemObjects);
            openCLAPIMap.Add("clEnqueueMarkerWithWaitList",CL_FUNC_TYPE.clEnqueueMarkerWithWaitList);
            openCLAPIMap.Add("clEnqueueBarrierWithWaitList",CL_FUNC_TYPE.clEnqueueBarrierWithWaitList);
            openCLAPIMap.Add("clGetExtensionFunctionAddressForPlatform",CL_FUNC_TYPE.clGetExtensionFunctionAddressForPlatform);
            openCLAPIMap.Add("clCreateFromGLTexture",CL_FUNC_TYPE.clCreateFromGLTexture);
            openCLAPIMap.Add("clGetExtensionFunctionAddress",CL_FUNC_TYPE.clGetExtensionFunctionAddress);

            // Each call type gets one group bit, and Add again throws on a duplicate. A
            // CL_FUNC_TYPE added to openCLAPIMap but left out here is still recognized by
            // ToCLAPIType, yet GetCLAPIGroup returns an empty list for it.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetPlatformIDs,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetPlatformInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetDeviceIDs,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetDeviceInfo,8u);
            // Context creation uses 1, retain 2, release 4 and the info query 8. This
            // create/retain/release/query pattern repeats for queues, memory objects, samplers,
            // programs, kernels and events.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateContext,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateContextFromType,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainContext,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseContext,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetContextInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateCommandQueue,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainCommandQueue,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseCommandQueue,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetCommandQueueInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateBuffer,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateSubBuffer,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateImage2D,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateImage3D,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainMemObject,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseMemObject,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetSupportedImageFormats,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetMemObjectInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetImageInfo,8u);
            // 4096 is the catch-all bit that GetCLAPIGroup turns into CLAPIGroup.Other. It also
            // covers clUnloadCompiler, clSetKernelArg, clSetUserEventStatus,
            // clSetCommandQueueProperty, the core device calls and the extension-address lookups.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clSetMemObjectDestructorCallback,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateSampler,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainSampler,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseSampler,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetSamplerInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateProgramWithSource,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateProgramWithBinary,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainProgram,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseProgram,4u);
            // clBuildProgram carries 1, so it counts as object creation alongside the
            // program-creation calls.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clBuildProgram,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clUnloadCompiler,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetProgramInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetProgramBuildInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateKernel,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateKernelsInProgram,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainKernel,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseKernel,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clSetKernelArg,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetKernelInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetKernelWorkGroupInfo,8u);
            // clWaitForEvents, clFlush and clFinish carry 512 and land in Synchronization. The
            // enqueued clEnqueueWaitForEvents carries 64 and lands in EnqueueOther with the
            // markers and barriers.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clWaitForEvents,512u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetEventInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateUserEvent,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainEvent,2u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseEvent,4u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clSetUserEventStatus,4096u);
            // clSetEventCallback is the only call given 1024, the SetCallback group.
            // clSetMemObjectDestructorCallback also registers a callback but carries 4096 and
            // reports as Other.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clSetEventCallback,1024u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetEventProfilingInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clFlush,512u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clFinish,512u);
            // All enqueued reads, writes, copies, maps and the unmap carry 16 and report as
            // EnqueueDataTransfer.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueReadBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueReadBufferRect,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueWriteBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueWriteBufferRect,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueCopyBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueCopyBufferRect,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueReadImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueWriteImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueCopyImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueCopyImageToBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueCopyBufferToImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueMapBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueMapImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueUnmapMemObject,16u);
            // The three launch calls carry 32, the only bit GetCLAPIGroup maps to EnqueueKernel.
            // For example, clEnqueueTask's mask 32 fails the tests for 1 through 16, passes the 32
            // test, then fails the rest, giving a one-element list.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueNDRangeKernel,32u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueTask,32u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueNativeKernel,32u);
            // Markers, the enqueued wait and barriers carry 64, which GetCLAPIGroup reports as
            // EnqueueOther.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueMarker,64u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueWaitForEvents,64u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueBarrier,64u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromGLBuffer,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromGLTexture2D,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromGLTexture3D,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromGLRenderbuffer,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetGLObjectInfo,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetGLTextureInfo,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueAcquireGLObjects,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueReleaseGLObjects,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetGLContextInfoKHR,128u);
            // The EXT-suffixed device calls carry 2048, decoded as the extensions group. Their
            // core counterparts clCreateSubDevices, clRetainDevice and clReleaseDevice, further
            // down, carry 4096 (Other) rather than the create, retain or release bits.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateSubDevicesEXT,2048u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainDeviceEXT,2048u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseDeviceEXT,2048u);
            // The D3D10 KHR calls carry 256 and so report as DirectXInterOp.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetDeviceIDsFromD3D10KHR,256u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromD3D10BufferKHR,256u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromD3D10Texture2DKHR,256u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromD3D10Texture3DKHR,256u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueAcquireD3D10ObjectsKHR,256u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueReleaseD3D10ObjectsKHR,256u);
            // clCreateEventFromGLsyncKHR carries 128, so it reports as OpenGLInterOp with the GL
            // sharing calls, not with the D3D10 calls listed just above it.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateEventFromGLsyncKHR,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clSetCommandQueueProperty,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateSubDevices,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clRetainDevice,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clReleaseDevice,4096u);
            // The newer creation calls, including compile and link, join the object-create group
            // 1. The fill and migrate calls below join data transfer 16, and the wait-list marker
            // and barrier join 64.
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateImage,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateProgramWithBuiltInKernels,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCompileProgram,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clLinkProgram,1u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clUnloadPlatformCompiler,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetKernelArgInfo,8u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueFillBuffer,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueFillImage,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueMigrateMemObjects,16u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueMarkerWithWaitList,64u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clEnqueueBarrierWithWaitList,64u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetExtensionFunctionAddressForPlatform,4096u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clCreateFromGLTexture,128u);
            clAPIGroupMap.Add(CL_FUNC_TYPE.clGetExtensionFunctionAddress,4096u);
        }

        /// <summary>
        /// Decodes the stored bit mask for type into a new list of groups. It tests the bits from 1
        /// up to 4096 in a fixed order, so a mask with several bits set yields groups in bit order.
        /// A type with no entry yields an empty list, never null. Example: clEnqueueReadBuffer maps
        /// to 16. The tests for 1, 2, 4 and 8 give zero, 16 &amp; 16 does not, and every higher
        /// test gives zero again, so the result holds only EnqueueDataTransfer.
        /// </summary>
        public List<CLAPIGroup> GetCLAPIGroup(CL_FUNC_TYPE type)
        {
            // A fresh list is built on each call, so a caller changing its list does not affect
            // later results.
            List<CLAPIGroup> lstGroup = new List<CLAPIGroup>();
            // Unknown and any other type without an entry skip decoding, leaving the list empty.
            if (clAPIGroupMap.ContainsKey(type))
            {
                // Bits above 4096 have no test below and are ignored. A mask of 0 gives the same
                // empty list as a missing entry.
                uint group = clAPIGroupMap[type];
                // Each test is independent rather than part of an else-if chain, so one mask could
                // produce several groups. With the constructor's single-bit values, exactly one
                // test passes.
                if ((group & 1u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.CLObjectCreate);
                }
                if ((group & 2u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.CLObjectRetain);
                }
                if ((group & 4u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.CLObjectRelease);
                }
                if ((group & 8u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.QueryInfo);
                }
                if ((group & 16u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.EnqueueDataTransfer);
                }
                if ((group & 32u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.EnqueueKernel);
                }
                if ((group & 64u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.EnqueueOther);
                }
                if ((group & 128u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.OpenGLInterOp);
                }
                if ((group & 256u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.DirectXInterOp);
                }
                if ((group & 512u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.Synchronization);
                }
                if ((group & 1024u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.SetCallback);
                }
                if ((group & 2048u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.Extentions);
                }
                if ((group & 4096u) != 0)
                {
                    lstGroup.Add(CLAPIGroup.Other);
                }
            }
            // Returned as is even when no test passed, so callers must handle an empty list.
            return lstGroup;
        }

        /// <summary>
        /// Converts a traced function name to its CL_FUNC_TYPE by exact, case-sensitive lookup in
        /// openCLAPIMap. Any name not added in the constructor, including one in a different letter
        /// case or with extra characters, returns CL_FUNC_TYPE.Unknown instead of throwing. A null
        /// name makes ContainsKey throw ArgumentNullException. Example: "clFinish" returns
        /// CL_FUNC_TYPE.clFinish, which GetCLAPIGroup turns into a list holding Synchronization;
        /// "clfinish" returns Unknown and then an empty group list.
        /// </summary>
        public CL_FUNC_TYPE ToCLAPIType(string name)
        {
            // ContainsKey followed by the indexer looks the key up twice. The indexer cannot miss
            // here, because the map is private and filled only in the constructor.
            if (openCLAPIMap.ContainsKey(name))
            {
                return openCLAPIMap[name];
            }
            else
            {
                // Unknown is the single fallback for every unrecognized name. The constructor
                // gives it no group mask, so GetCLAPIGroup returns an empty list for it.
                return CL_FUNC_TYPE.Unknown;
            }
        }
    }
}
