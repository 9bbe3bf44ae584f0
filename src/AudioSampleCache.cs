/*
 * Defines an in-memory cache item for audio samples and the small types around it.
 * AudioSampleProperties feeds the item's constructor, which sizes a byte buffer from its
 * SampleCount and copies that count into an AudioSampleBufferDescription. The item reports itself
 * as neither persistable nor stream-capable, and every Read and Write overload returns false
 * without touching its input.
 */
using System.IO;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Cache item for an audio file.
    /// </summary>
    public class AudioSampleCacheItem : ICacheItem
    {
        public byte[] Samples;
        private string _path;
        private AudioSampleBufferDescription _bufferDesc;

        public bool IsPersistable
        {
            get { return false; }
        }

        public bool CanHandleStream
        {
            get { return false; }
        }

        public bool Read(System.IO.Stream inputStream, object requestProps)
        {
            return false;
        }

        public bool Read(string fileName, object requestProps)
        {
            return false;
        }

        public bool Write(System.IO.Stream outputStream,  object requestProps)
        {
            return false;
        }
        
        public bool Write(string fileName, object requestProps)
        {
            return false;
        }

        public AudioSampleCacheItem()
        {
        }

        public AudioSampleCacheItem(string filePath, AudioSampleProperties audioProps)
        {
            _path = filePath;
            // Allocates one byte per sample, so a SampleCount of 4410 yields a 4410-byte buffer; a
            // negative count makes the allocation throw.
            Samples = new byte[audioProps.SampleCount];
            _bufferDesc = new AudioSampleBufferDescription();
            _bufferDesc.SampleCount = audioProps.SampleCount;
        }

        public int SampleCount
        {
            get
            {
                // Reads the array length, so Samples must be assigned first; after the
                // parameterless constructor it is null.
                return this.Samples.Length;
            }
        }

        public AudioSampleBufferDescription BufferDescription
        {
            get
            {
                return _bufferDesc;
            }
        }
    }

    /// <summary>
    /// Properties of the audio file
    /// </summary>
    public class AudioSampleProperties
    {
        public int SampleCount;
        /// <summary>
        /// Not set by the constructor, so it stays 0 unless assigned.
        /// </summary>
        public int SamplesPerSecond;

        public AudioSampleProperties(int sampleCount)
        {
            SampleCount = sampleCount;
        }
    }

    public class AudioSampleBufferDescription
    {
        public int SampleCount;

        public AudioSampleBufferDescription()
        {
        }
    }

    /// <summary>
    /// Pairs a sample source with an integer supplied by the caller; the constructor stores both as
    /// given.
    /// </summary>
    public class WavCacheResult
    {
        public IWavSamples _ws;
        public int _FirstRequested;

        public WavCacheResult(IWavSamples ws, int FirstRequested)
        {
            _ws = ws;
            _FirstRequested = FirstRequested;
        }
    }
}
