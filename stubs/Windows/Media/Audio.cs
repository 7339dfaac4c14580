// Stand-in for the WinRT audio graph (Windows.Media.Audio, Windows.Media frames and buffers): no
// audio engine exists off Windows, so no graph is created and no frame is ever delivered.
using System;
using Windows.Foundation;
using Windows.Media.Render;

namespace Windows.Media.Render
{
    public enum AudioRenderCategory
    {
        Other,
        Speech
    }
}

namespace Windows.Foundation
{
    public interface IMemoryBufferReference : IDisposable
    {
        uint Capacity { get; }
    }
}

namespace Windows.Media
{
    public enum AudioBufferAccessMode
    {
        Read,
        ReadWrite,
        Write
    }

    public sealed class AudioBuffer : IDisposable
    {
        public uint Length { get; }

        public IMemoryBufferReference CreateReference()
        {
            throw new NotSupportedException("No audio buffer memory off Windows.");
        }

        public void Dispose()
        {
        }
    }

    public sealed class AudioFrame : IDisposable
    {
        public AudioBuffer LockBuffer(AudioBufferAccessMode mode)
        {
            // This throws for every mode, where Windows gives the frame's buffer locked for that
            // access.
            throw new NotSupportedException("No audio buffer memory off Windows.");
        }

        public void Dispose()
        {
        }
    }
}

namespace Windows.Media.Audio
{
    public enum AudioGraphCreationStatus
    {
        Success,
        DeviceNotAvailable,
        FormatNotSupported,
        UnknownFailure
    }

    public enum AudioDeviceNodeCreationStatus
    {
        Success,
        DeviceNotAvailable,
        FormatNotSupported,
        UnknownFailure,
        AccessDenied
    }

    public interface IAudioNode : IDisposable
    {
    }

    public sealed class AudioGraphSettings
    {
        public AudioGraphSettings(AudioRenderCategory audioRenderCategory)
        {
            AudioRenderCategory = audioRenderCategory;
        }

        public AudioRenderCategory AudioRenderCategory { get; set; }
    }

    public sealed class CreateAudioGraphResult
    {
        internal CreateAudioGraphResult(AudioGraphCreationStatus status, AudioGraph graph)
        {
            Status = status;
            Graph = graph;
        }

        public AudioGraphCreationStatus Status { get; }

        public AudioGraph Graph { get; }
    }

    public sealed class CreateAudioDeviceInputNodeResult
    {
        internal CreateAudioDeviceInputNodeResult(AudioDeviceNodeCreationStatus status, AudioDeviceInputNode node)
        {
            Status = status;
            DeviceInputNode = node;
        }

        public AudioDeviceNodeCreationStatus Status { get; }

        public AudioDeviceInputNode DeviceInputNode { get; }
    }

    public sealed class AudioDeviceInputNode : IAudioNode
    {
        public void AddOutgoingConnection(IAudioNode destination)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class AudioFrameOutputNode : IAudioNode
    {
        public AudioFrame GetFrame()
        {
            return new AudioFrame();
        }

        public void Dispose()
        {
        }
    }

    public sealed class AudioGraph : IDisposable
    {
        private AudioGraph()
        {
        }

        public event TypedEventHandler<AudioGraph, object> QuantumStarted;

        public static IAsyncOperation<CreateAudioGraphResult> CreateAsync(AudioGraphSettings settings)
        {
            // This always gives DeviceNotAvailable with a null Graph for any settings, where
            // Windows builds a graph when an audio device is present.
            return AsyncOperation<CreateAudioGraphResult>.FromResult(new CreateAudioGraphResult(AudioGraphCreationStatus.DeviceNotAvailable, null));
        }

        public AudioFrameOutputNode CreateFrameOutputNode()
        {
            return new AudioFrameOutputNode();
        }

        /// <summary>
        /// Start does nothing, so QuantumStarted is never raised, where Windows raises it before
        /// each processing quantum.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
        }
    }
}
