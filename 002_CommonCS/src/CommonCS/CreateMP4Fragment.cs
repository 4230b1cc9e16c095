/*
 * Builds the byte payloads of MP4 boxes and MPEG-4 descriptors used for fragmented MP4 output.
 * Each class overrides PopulateData: it calls the base version first and then appends its own
 * fields to the inherited listData. Multi-byte integers come from BitConverter.GetBytes and are
 * reversed, so on a little-endian host they are written most significant byte first. Nested
 * descriptors are written inline through OutputData, while sample entries attach child boxes
 * through listChildren. Callers set fields and lists before PopulateData runs, because each field
 * is read only at that point. SampleGroup holds raw samples and timing apart from any box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml.Serialization;

namespace CommonCS
{
    public class DecoderConfigDescriptor : BaseDescriptor
    {
        /// <summary>
        /// Tag byte passed to the base descriptor constructor; this descriptor nests its
        /// DecoderSpecificInfo and profile-level descriptors after its own fixed fields.
        /// </summary>
        public const byte DecoderConfigDescrTag = 0x04;
        public byte objectTypeIndication { get; set; }
        public byte streamType { get; set; }
        public bool upStream { get; set; }
        public uint bufferSizeDB { get; set; }
        public uint maxBitrate { get; set; }
        public uint avgBitrate { get; set; }
        public List<DecoderSpecificInfo> listDecoderSpecificInfo = new List<DecoderSpecificInfo>();
        public List<ProfileLevelIndicationIndexDescriptor> listprofileLevelIndicationIndexDescr = new List<ProfileLevelIndicationIndexDescriptor>();
        public DecoderConfigDescriptor() : base(DecoderConfigDescrTag) { }
        public override void PopulateData()
        {
            base.PopulateData();
            listData.Add(objectTypeIndication);
            // Packs one byte as streamType in bits 7–2, upStream in bit 1 and a constant 1 in bit
            // 0; streamType 4 with upStream false gives 0x10 | 0x01 = 0x11, and streamType bits
            // above the sixth are shifted out by the byte cast.
            byte b = (byte)(streamType << 2);
            b = (byte)(b | (upStream ? 2 : 0));
            b |= 1;
            listData.Add(b);
            // bufferSizeDB is stored as a 24-bit field: the reversed four bytes lose their leading
            // (most significant) byte, so 0x00123456 is written as 12 34 56 and any value at or
            // above 2^24 loses its top byte.
            IEnumerable<byte> b_bufferSizeDB = BitConverter.GetBytes(bufferSizeDB).Reverse<byte>();
            listData.AddRange(b_bufferSizeDB.Skip<byte>(1));
            listData.AddRange(BitConverter.GetBytes(maxBitrate).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(avgBitrate).Reverse<byte>());
            // Nested descriptors follow the fixed fields in list order, each serialized by its own
            // OutputData.
            foreach (DecoderSpecificInfo me in listDecoderSpecificInfo)
            {
                listData.AddRange(me.OutputData());
            }
            foreach (ProfileLevelIndicationIndexDescriptor pls in listprofileLevelIndicationIndexDescr)
            {
                listData.AddRange(pls.OutputData());
            }
        }
    }
    public class SLConfigDescriptor : BaseDescriptor
    {
        public const byte SLConfigDescrTag = 0x06;
        /// <summary>
        /// Single payload byte written after the base descriptor output.
        /// </summary>
        public byte predefined = 0x02; // 0x02 for an MP4 file (at least by default)
        public SLConfigDescriptor() : base(SLConfigDescrTag) { }
        public override void PopulateData()
        {
            base.PopulateData();
            listData.Add(predefined);
        }
    }
    public class MP4BOX_ESDBox : MP4BoxFull
    {
        public ES_Descriptor esDescriptor = new ES_Descriptor();
        public MP4BOX_ESDBox() : base("esds") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // The whole ES descriptor, as produced by its OutputData, forms the box payload after
            // the base output.
            listData.AddRange(esDescriptor.OutputData());
        }
    }
    public class MP4BOX_MP4VisualSampleEntry : MP4BOX_VisualSampleEntry
    {
        public MP4BOX_ESDBox esds = new MP4BOX_ESDBox();
        /// <summary>
        /// The esds box is added to the children once, at construction, so replacing the esds field
        /// later does not change what is in listChildren.
        /// </summary>
        public MP4BOX_MP4VisualSampleEntry() : base("mp4v") { listChildren.Add(esds); }
    }

    // stts contains the duration of the sample in the media's time scale
    public class MP4BOX_TimeToSampleBox : MP4BoxFull
    {
        public uint entry_count { get; set; }
        public List<TimeToSample> listTimeToSample = new List<TimeToSample>();
        public MP4BOX_TimeToSampleBox() : base("stts") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // entry_count is always recomputed from the list, so any value set by a caller is
            // overwritten; with two entries the payload is 00 00 00 02 followed by two 8-byte
            // pairs.
            entry_count = (uint)listTimeToSample.Count;
            listData.AddRange(BitConverter.GetBytes(entry_count).Reverse<byte>());
            foreach (TimeToSample sample in listTimeToSample)
            {
                // Each entry is written as sample_count then sample_delta, both as 32-bit
                // big-endian values.
                listData.AddRange(BitConverter.GetBytes(sample.sample_count).Reverse<byte>());
                listData.AddRange(BitConverter.GetBytes(sample.sample_delta).Reverse<byte>());
            }
        }
    }

    // Random Access Points
    public class MP4BOX_SyncSampleBox : MP4BoxFull
    {        
        uint entry_count { get; set; }
        public List<uint> listSampleNumber = new List<uint>();       
        public MP4BOX_SyncSampleBox() : base("stss") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // Count is taken from listSampleNumber, then each sample number follows as a 32-bit
            // big-endian value.
            entry_count = (uint)listSampleNumber.Count;
            listData.AddRange(BitConverter.GetBytes(entry_count).Reverse<byte>());
            foreach (uint sampleNumber in listSampleNumber)
            {
                listData.AddRange(BitConverter.GetBytes(sampleNumber).Reverse<byte>());
            }
        }

    }
    // stsz gives the defalt sample size and the sample sizes
    public class MP4BOX_SampleSizeBox : MP4BoxFull
    {
        public uint sample_size { get; set; }
        public uint sample_count { get; set; }
        public List<uint> listSampleSize = new List<uint>();       
        public MP4BOX_SampleSizeBox() : base("stsz") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(sample_size).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(sample_count).Reverse<byte>());
            // A nonzero sample_size means every sample has that size, and listSampleSize is
            // ignored entirely.
            if (sample_size == 0) // if the sample size varies, an array must be used
            {
                // With sample_size 0, sample_count is not derived from the list and must be set to
                // match it; for example, sample_count 3 with two listed sizes throws before any
                // size is written.
                if (sample_count != (uint)listSampleSize.Count)
                    throw new Exception("sample_count must equal to the count of sample size list in SampleSizeBox.  Currenlty sample_count: " + sample_count + ", count of sample size list:" + listSampleSize.Count);
                foreach (uint size in listSampleSize)
                {
                    listData.AddRange(BitConverter.GetBytes(size).Reverse<byte>());
                }
            }
        }
    }
    // stsc gives the mapping from samples to chunks in the film
    public class MP4BOX_SampleToChunkBox : MP4BoxFull
    {
        uint entry_count = 0;        
        public List<SampleToChunk> listSampleToChunk = new List<SampleToChunk>();
        public MP4BOX_SampleToChunkBox() : base("stsc") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // Recomputed from the list; each entry then adds first_chunk, samples_per_chunk and
            // sample_description_index, 12 bytes in all.
            entry_count = (uint)listSampleToChunk.Count;
            listData.AddRange(BitConverter.GetBytes(entry_count).Reverse<byte>());
            foreach (SampleToChunk stoc in listSampleToChunk)
            {
                listData.AddRange(BitConverter.GetBytes(stoc.first_chunk).Reverse<byte>());
                listData.AddRange(BitConverter.GetBytes(stoc.samples_per_chunk).Reverse<byte>());
                listData.AddRange(BitConverter.GetBytes(stoc.sample_description_index).Reverse<byte>());
            }
        }
    }
    // stco gives the location of each chunk in the stream (the absolute offset from the beginning of the file)
    public class MP4BOX_ChunkOffsetBox : MP4BoxFull
    {
        uint entry_count = 0 ;
        public List<uint> listChunkOffset = new List<uint>();
        public MP4BOX_ChunkOffsetBox() : base("stco") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // Recomputed from the list; each offset is a 32-bit value, so offsets must fit in a
            // uint.
            entry_count = (uint)listChunkOffset.Count;
            listData.AddRange(BitConverter.GetBytes(entry_count).Reverse<byte>());
            foreach (uint chunkoffset in listChunkOffset)
            {
                listData.AddRange(BitConverter.GetBytes(chunkoffset).Reverse<byte>());
            }
        }
    }
    public class MP4BOX_MediaDataBox : MP4Box
    {
        public List<byte> listMediaData = new List<byte>();
        public MP4BOX_MediaDataBox():base("mdat")
        {
        }
        public override void PopulateData()
        {
            base.PopulateData();
            // Media bytes are appended one at a time after the base output, in list order.
            foreach(byte b in listMediaData)
            {
                listData.Add(b);
            }
        }
    }
    // moof and mfhd
    // MovieFragmentHeaderBox
    public class MP4BOX_MovieFragmentHeaderBox : MP4BoxFull
    {
        public uint sequence_number { get; set; }
        public MP4BOX_MovieFragmentHeaderBox() : base("mfhd") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // The sequence number is the only payload field, 4 bytes big-endian.
            listData.AddRange(BitConverter.GetBytes(sequence_number).Reverse<byte>());
        }
    }
    public class MP4BOX_TrackExtendsBox : MP4BoxFull
    {
        public MP4BOX_TrackExtendsBox() : base("trex") { version = 0; }
        public uint track_ID { get; set; }
        public uint default_sample_description_index { get; set; }
        public uint default_sample_duration { get; set; }
        public uint default_sample_size { get; set; }
        public byte sample_depends_on { get; set; }
        public byte sample_is_depended_on { get; set; }
        public byte sample_has_redundancy { get; set; }
        public byte sample_padding_value { get; set; }
        public bool sample_is_difference_sample { get; set; }
        public ushort sample_degradation_priority { get; set; }
        public override void PopulateData()
        {
            base.PopulateData();
            // Four 32-bit defaults are written in field order: track, description index, duration,
            // size.
            listData.AddRange(BitConverter.GetBytes(track_ID).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(default_sample_description_index).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(default_sample_duration).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(default_sample_size).Reverse<byte>());
            
            // First flag byte carries only sample_depends_on, masked to its low two bits.
            byte b = (byte)(sample_depends_on & 0x03);
            listData.Add(b);
            // Second flag byte: is_depended_on in bits 7–6, has_redundancy in bits 5–4, padding in
            // bits 3–1 and the difference flag in bit 0; values 1, 0, 0 and true give 0x40 | 0x01
            // = 0x41. Bits outside each mask are dropped.
            b = (byte)(((sample_is_depended_on & 0x03) << 6)|((sample_has_redundancy & 0x03) << 4) | ((sample_padding_value & 0x07) << 1) | (sample_is_difference_sample? 1 : 0));
            listData.Add(b);
            // Degradation priority closes the 32-bit sample-flags field as a 16-bit big-endian
            // value.
            listData.AddRange(BitConverter.GetBytes(sample_degradation_priority).Reverse<byte>());
        }
    }
    //info [ISO 14496-15] 5.2.4.1.2	Semantics
    public class AVCDecoderConfigurationRecord
    {
        /// <summary>
        /// Plain data holder read by MP4BOX_AVCConfigurationBox.PopulateData; listSPS and listPPS
        /// each hold one parameter set as raw bytes.
        /// </summary>
        public byte configurationVersion = 0x01;
        public byte AVCProfileIndication;
        public byte profile_compatibility;
        public byte AVCLevelIndication;
        public byte lengthSizeMinusOne;
        public List<List<byte>> listSPS = new List<List<byte>>();
        public List<List<byte>> listPPS = new List<List<byte>>();
    }
    // avcC
    // [ISO 14496-15] 2010 page 13 5.2.4 Sample entry name and format
    // Syntax
    /*
     * class AVCConfigurationBox extends Box(‘avcC’) { 
		AVCDecoderConfigurationRecord() AVCConfig;
       } 
    */

    public class MP4BOX_AVCConfigurationBox : MP4Box
    {
        public AVCDecoderConfigurationRecord AVCConfig = new AVCDecoderConfigurationRecord();
        public MP4BOX_AVCConfigurationBox() : base("avcC") { }
        public override void PopulateData()
        {
            base.PopulateData();
            listData.Add(AVCConfig.configurationVersion);
            listData.Add(AVCConfig.AVCProfileIndication);
            listData.Add(AVCConfig.profile_compatibility);
            listData.Add(AVCConfig.AVCLevelIndication);
            // Only the low two bits of lengthSizeMinusOne are kept.
            listData.Add((byte)(AVCConfig.lengthSizeMinusOne & 0x03));
            // The check runs before the count byte is written, so more than 31 sequence parameter
            // sets throws an exception with this box's data partly appended.
            if(AVCConfig.listSPS.Count > 0x1F) throw new Exception("numOfSequenceParameterSets in AVCDecoderConfigurationRecord cannot be greater than 0x1F (i.e. 31)");
            listData.Add((byte)(AVCConfig.listSPS.Count));
            foreach(List<byte> sps in AVCConfig.listSPS)
            {
                // Each parameter set is preceded by its length as a 16-bit big-endian value; a
                // 10-byte SPS gives 00 0A then the 10 bytes.
                listData.AddRange(BitConverter.GetBytes((ushort)sps.Count).Reverse<byte>());
                foreach (byte b in sps)
                {
                    listData.Add(b);
                }
            }
            // The picture parameter set count uses the whole byte, so up to 255 sets are allowed.
            if (AVCConfig.listPPS.Count > 0xFF) throw new Exception("numOfPictureParameterSets in AVCDecoderConfigurationRecord cannot be greater than 0xFF (i.e. 255)");
            listData.Add((byte)(AVCConfig.listPPS.Count));
            foreach (List<byte> pps in AVCConfig.listPPS)
            {
                listData.AddRange(BitConverter.GetBytes((ushort)pps.Count).Reverse<byte>());
                foreach (byte b in pps)
                {
                    listData.Add(b);
                }
            }
        }
    }
    // btrt
    public class MP4BOX_MPEG4BitRateBox : MP4Box
    {
        public MP4BOX_MPEG4BitRateBox() : base("btrt") { }
        public uint bufferSizeDB { get; set; }
        public uint maxBitrate { get; set; }
        public uint avgBitrate { get; set; }
        public override void PopulateData()
        {
            base.PopulateData();
            // Three 32-bit big-endian fields in fixed order: buffer size, max bitrate, average
            // bitrate.
            listData.AddRange(BitConverter.GetBytes(bufferSizeDB).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(maxBitrate).Reverse<byte>());
            listData.AddRange(BitConverter.GetBytes(avgBitrate).Reverse<byte>());
        }
    }
    // m4ds
    public class MP4BOX_MPEG4ExtensionDescriptorsBox : MP4Box
    {
        public MP4BOX_MPEG4ExtensionDescriptorsBox() : base("m4ds") { }
        public override void PopulateData()
        {
            // Adds nothing beyond the base output.
            base.PopulateData();
        }
    }

    // avc1
    /*
     * info [ISO 14496-15] 2010 page 12 
		5.2.3.1	Syntax 
		class AVCSampleEntry() extends VisualSampleEntry (‘avc1’){
		    AVCConfigurationBox config;
		    MPEG4BitRateBox (); //optional
		    MPEG4ExtensionDescriptorsBox (); //optional
		}
     */
    public class AVCSampleEntry : MP4BOX_VisualSampleEntry
    {
        public MP4BOX_AVCConfigurationBox config = new MP4BOX_AVCConfigurationBox();
        public MP4BOX_MPEG4ExtensionDescriptorsBox extDescriptor;
        public MP4BOX_MPEG4BitRateBox mp4Bitrate;
        public AVCSampleEntry() : base("avc1") { }
        public override void PopulateData()
        {
            base.PopulateData();
            // Children are rebuilt each time PopulateData runs: config always, then the optional
            // boxes only when their fields are non-null. Anything else placed in listChildren is
            // dropped, and calling it twice does not duplicate entries.
            listChildren.Clear();
            listChildren.Add(config);
            if (extDescriptor != null) listChildren.Add(extDescriptor);
            if (mp4Bitrate != null) listChildren.Add(mp4Bitrate);
        }
    }
    public class MP4BOX_TrackFragmentHeaderBox : MP4BoxFull
    {
        public uint track_ID;
        public UInt64 base_data_offset { get; set; }
        public uint sample_description_index { get; set; }
        public uint default_sample_duration { get; set; }
        public uint default_sample_size { get; set; }
        public uint default_sample_flags { get; set; }
        public MP4BOX_TrackFragmentHeaderBox() : base("tfhd") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(track_ID).Reverse<byte>());
            // Optional fields follow track_ID only when their bit is set in flags[2], in this
            // order; base_data_offset is 64-bit. With flags[2] = 0x18, duration and size are
            // written and the other fields are skipped.
            if ((flags[2] & 0x01) > 0) listData.AddRange(BitConverter.GetBytes(base_data_offset).Reverse<byte>());
            if ((flags[2] & 0x02) > 0) listData.AddRange(BitConverter.GetBytes(sample_description_index).Reverse<byte>());
            if ((flags[2] & 0x08) > 0) listData.AddRange(BitConverter.GetBytes(default_sample_duration).Reverse<byte>());
            if ((flags[2] & 0x10) > 0) listData.AddRange(BitConverter.GetBytes(default_sample_size).Reverse<byte>());
            if ((flags[2] & 0x20) > 0) listData.AddRange(BitConverter.GetBytes(default_sample_flags).Reverse<byte>());
        }
    }
    public class MP4BOX_TrackRunBox : MP4BoxFull
    {
        public uint sample_count;
        public int data_offset { get; set; }
        public uint first_sample_flags { get; set; }
        public List<SampleRun> listSampleRun = new List<SampleRun>();
        public MP4BOX_TrackRunBox() : base("trun") { version = 0; }
        public override void PopulateData()
        {
            base.PopulateData();
            // sample_count is written as set and not taken from listSampleRun, so the caller keeps
            // the two in step.
            listData.AddRange(BitConverter.GetBytes(sample_count).Reverse<byte>());
            // data_offset is a signed 32-bit value, so it may be negative.
            if ((flags[2] & 0x01) > 0) listData.AddRange(BitConverter.GetBytes(data_offset).Reverse<byte>());
            if ((flags[2] & 0x04) > 0) listData.AddRange(BitConverter.GetBytes(first_sample_flags).Reverse<byte>());
            // For every run entry, the per-sample fields present are chosen by bits 0x01–0x08 of
            // flags[1]; with flags[1] = 0x03, each sample adds only duration and size, 8 bytes.
            foreach (SampleRun sr in listSampleRun)
            {
                if ((flags[1] & 0x01) > 0) listData.AddRange(BitConverter.GetBytes(sr.sample_duration).Reverse<byte>());
                if ((flags[1] & 0x02) > 0) listData.AddRange(BitConverter.GetBytes(sr.sample_size).Reverse<byte>());
                if ((flags[1] & 0x04) > 0) listData.AddRange(BitConverter.GetBytes(sr.sample_flags).Reverse<byte>());
                if ((flags[1] & 0x08) > 0) listData.AddRange(BitConverter.GetBytes(sr.sample_composition_time_offset).Reverse<byte>());
            }
        }
    }
    /// <summary>
    /// Groups raw samples, each a byte list, with a delta time and a timestamp that defaults to
    /// local time at construction.
    /// </summary>
    public class SampleGroup
    {        
        public List<List<byte>> listSamples { get; set; }
        public uint uiDeltaTime { get; set; }
        public DateTime dtTimeStamp { get; set; }
        public SampleGroup()
        {
            listSamples = new List<List<byte>>();
            dtTimeStamp = DateTime.Now;
        }
    }
}
