using System.Linq;

namespace Braveren.AppFramework
{
    /// <summary>
    /// This class is for the IWavSamples interface.
    /// It showns how IWavSamples can be filled from a manager object.
    /// </summary>
    public interface IWavSamples
    {
        /// <summary>
        /// Gets or sets the value of the first member of IWavSamples.
        /// </summary>
        int First
        {
            // Index of the first sample held by this object; together with Count it gives the
            // covered sample span.
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the value of the int member count.
        /// </summary>
        int Count
        {
            // Number of samples covered from First onward; GetSamples returns data for this span
            // per channel.
            get;
            set;
        }


        /// <summary>
        /// Gets or sets the value of the member channels/
        /// </summary>
        byte Channels
        {
            // A byte limits the channel count to 255; GetSamples takes a channel index of the same
            // type.
            get;
            set;
        }


        /// <summary>
        /// This method returns a sample buffer array.
        /// </summary>
        /// <param name="Channel">the specific channel for request the sample the samples.</param>
        /// <returns>returns the sample buffer.</returns>
        byte[] GetSamples(byte Channel);
    }
}
