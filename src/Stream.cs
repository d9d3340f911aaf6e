namespace CoilWoundDiagrams
{
    public enum StreamType { In, Out }

    /// <summary>
    /// A stream number entering (In) or leaving (Out) a bundle on one side.
    /// </summary>
    public class Stream
    {
        public int StreamNumber { get; set; }
        public StreamType StreamType { get; set; }

        public Stream()
        {
        }

        public Stream(Stream other)
        {
            StreamNumber = other.StreamNumber;
            StreamType = other.StreamType;
        }
    }
}
