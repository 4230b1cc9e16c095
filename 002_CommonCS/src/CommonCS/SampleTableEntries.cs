namespace CommonCS
{
    /// <summary>
    ///   Sample count and sample delta of a time-to-sample entry.
    /// </summary>
    public struct TimeToSample
    {
        public uint sample_count;
        public uint sample_delta;
    }

    /// <summary>
    ///   Sample-to-chunk entry.
    /// </summary>
    public struct SampleToChunk
    {
        public uint first_chunk;
        public uint samples_per_chunk;
        public uint sample_description_index;
    }

    /// <summary>
    ///   Sample run description.
    /// </summary>
    public struct SampleRun
    {
        public uint sample_duration;
        public uint sample_size;
        public uint sample_flags;
        public uint sample_composition_time_offset;
    }
}
