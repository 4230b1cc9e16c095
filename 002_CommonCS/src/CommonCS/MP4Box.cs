/*
 * Builds MP4 boxes in memory and writes them to a stream. Each box subclass overrides PopulateData
 * to refill the shared listData byte list with its own fields. It calls base.PopulateData first,
 * so base-class fields come first. Most multi-byte fields are written as BitConverter bytes
 * reversed, which gives big-endian output on a little-endian machine. Length and Write both call
 * PopulateData, so field values can change at any time before writing. Write emits a 4-byte size,
 * the 4-byte type, listData, each extra chunk in listDataList, then each child box recursively, so
 * boxes in listChildren form a nested tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace CommonCS
{
    public class MP4Box
    {
        /// <summary>
        /// The four type bytes written right after the size, set through sType or directly; Length
        /// reads their count and Write rejects null.
        /// </summary>
        public byte[] abType;

        /// <summary>
        /// Set by Write just before output; Length uses only its byte width (4), not its value.
        /// </summary>
        uint uiSize { get; set; }

        /// <summary>
        /// Bytes of this box's own fields, cleared and rebuilt by every PopulateData call.
        /// </summary>
        public List<byte> listData = new List<byte>();

        /// <summary>
        /// Extra payload chunks written after listData in list order and counted by Length;
        /// PopulateData does not clear them, so they stay across repeated writes.
        /// </summary>
        public List<List<byte>> listDataList = new List<List<byte>>();

        /// <summary>
        /// The children of current MP4 box
        /// </summary>
        public List<MP4Box> listChildren = new List<MP4Box>();

        /// <summary>
        /// Leaves abType null, so a type must be assigned before Length or Write is used.
        /// </summary>
        public MP4Box()
        {
        }
        public MP4Box(string _sType)
        {
            this.sType = _sType;
        }
        public string sType
        {
            get 
            {
                // The getter decodes only the first four type bytes.
                if (abType == null)
                {
                    throw new Exception("Type has not been assined.");
                }
                return System.Text.Encoding.UTF8.GetString(abType,0,4);
            }
            set 
            {
                // The check counts characters; the stored array holds the UTF-8 bytes of the
                // string.
                if (value.Length != 4)
                {
                    throw new Exception("The MP4 container box type must have exactly 4 character.  The current one is: " + value);
                }
                abType = System.Text.Encoding.UTF8.GetBytes(value);
            }
        }

        /// <summary>
        /// Calculate the total box length, including the size and type fields and the children
        /// </summary>
        public virtual uint Length
        {
            get
            {
                // Refreshing listData first makes the count match current field values; the
                // leading term is 4 (the width of a uint). Example: a bare MP4BoxFull gives 4 + 4
                // + 4 (version and flags) = 12.
                PopulateData();
                uint iSize = (uint)(BitConverter.GetBytes(uiSize).Length + abType.Length + listData.Count);

                foreach (List<byte> list in listDataList)
                {
                    iSize += (uint)list.Count;
                }
                // Each child's Length already includes its own 8-byte header and its own children.
                foreach(MP4Box box in listChildren)
                {
                    iSize += box.Length;
                }

                return iSize;
            }
        }

        public virtual void PopulateData()
        {
            listData.Clear();
        }

        public virtual void Write(Stream stream)
        {
            // Length below calls PopulateData again; because PopulateData clears listData before
            // refilling it, the repeat yields the same bytes.
            PopulateData();

            if (abType == null)
            {
                throw new Exception("Type has not been assined.");
            }

            uiSize = Length;

            byte[] abSize = BitConverter.GetBytes(uiSize);

            // The size covers the whole box, including these 8 header bytes and all children.
            stream.Write(abSize.Reverse().ToArray(), 0, abSize.Length);

            stream.Write(abType, 0, abType.Length);

            if (listData.Count > 0)
            {
                stream.Write(listData.ToArray(), 0, listData.Count);
            }

            foreach (List<byte> list in listDataList)
            {
                stream.Write(list.ToArray(), 0, list.Count);
            }

            // Children follow this box's own payload, which matches the order Length used to count
            // them.
            foreach (MP4Box box in listChildren)
            {
                box.Write(stream);
            }
        }
    }

    /// <summary>
    /// Adds the one-byte version and three flag bytes that start a full box's payload; subclasses
    /// call base.PopulateData first, so these four bytes precede their fields.
    /// </summary>
    public class MP4BoxFull : MP4Box
    {
        public MP4BoxFull(string sType)
            : base(sType)
        {
        }
        public byte version { get; set; }

        /// <summary>
        /// Written in array order as is; keeping three bytes makes the version-and-flags header
        /// exactly four bytes.
        /// </summary>
        public byte[] flags = new byte[3];

        public override void PopulateData()
        {
            base.PopulateData();
            listData.Add(version);
            listData.AddRange(flags);
        }
    }
    /// <summary>
    /// Builds the ftyp payload: major brand, big-endian minor version, then four bytes per
    /// compatible brand. Example: one compatible brand gives 4 + 4 + 4 = 12 payload bytes, so
    /// Length is 20.
    /// </summary>
    public class FileTypeBox : MP4Box
    {
        public FileTypeBox()
            : base("ftyp")
        {
        }

        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(major_brand);
            listData.AddRange(BitConverter.GetBytes(minor_version).Reverse());
            if (compatible_brands != null)
            {
                foreach (string sCompatibleBrand in compatible_brands)
                {
                    // The check runs inside PopulateData, so a bad brand throws when Length or
                    // Write is called, not when it is added to the list.
                    if (sCompatibleBrand.Length != 4)
                    {
                        throw new Exception("A compatible brand does not have exactly 4 characters.  The wrong compatible brand is " + sCompatibleBrand);
                    }
                    listData.AddRange(System.Text.Encoding.UTF8.GetBytes(sCompatibleBrand));
                }
            }
        }
        public uint minor_version { get; set; }
        /// <summary>
        /// Four zero bytes until sMajorBrand is set.
        /// </summary>
        byte[] major_brand = new byte[4];

        public string sMajorBrand
        {
            get 
            {
                return System.Text.Encoding.UTF8.GetString(major_brand,0,4);
            }
            set 
            {
                if (value.Length != 4)
                {
                    throw new Exception("The MP4 FileTypeBox's major brand must have exactly 4 character.  The current one is: " + value);
                }
                major_brand = System.Text.Encoding.UTF8.GetBytes(value);
            }
        }
        
        public List<string> compatible_brands = new List<string>();
    }
    /// <summary>
    /// Writes a version-0 mvhd payload. It holds four 32-bit times, rate, volume, reserved fields,
    /// the nine-entry matrix, six zero words and next_track_ID. Counting version and flags, that is
    /// 100 bytes, so Length is 108 with no children.
    /// </summary>
    public class MP4Box_MovieHeader : MP4BoxFull
    {
        private short reserved = 0;

        public uint creation_time { get; set; }
        public uint modification_time { get; set; }
        public uint timescale { get; set; }
        public uint duration { get; set; }

        /// <summary>
        /// 0x00010000 is 1.0 in 16.16 fixed point; volume 0x0100 is 1.0 in 8.8 fixed point.
        /// </summary>
        private Int32 rate = 0x00010000;
        private short volume = 0x0100;
        private Int32[] ai_reserved = new Int32[2];
        private UInt32[] matrix = { 0x00010000, 0, 0, 0, 0x00010000, 0, 0, 0, 0x40000000 };

        private UInt32[] pre_defined = new UInt32[6];
        /// <summary>
        /// Defaults to all ones until the caller assigns a value.
        /// </summary>
        public UInt32 next_track_ID = 0xffffffff;


        public MP4Box_MovieHeader()
            : base("mvhd")
        {
            this.version = 0;
            // The 32-bit time fields written below match version 0.
            this.flags = new byte[3];
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(creation_time).Reverse());
            listData.AddRange(BitConverter.GetBytes(modification_time).Reverse());
            listData.AddRange(BitConverter.GetBytes(timescale).Reverse());
            listData.AddRange(BitConverter.GetBytes(duration).Reverse());
            listData.AddRange(BitConverter.GetBytes(rate).Reverse());
            // volume and reserved are shorts, so each adds two bytes rather than four.
            listData.AddRange(BitConverter.GetBytes(volume).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved).Reverse());
            foreach(Int32 i in ai_reserved)
            {
                listData.AddRange(BitConverter.GetBytes(i).Reverse());
            }
            foreach(UInt32 u in matrix)
            {
                listData.AddRange(BitConverter.GetBytes(u).Reverse());
            }
            foreach(UInt32 u in pre_defined)
            {
                listData.AddRange(BitConverter.GetBytes(u).Reverse());
            }
            listData.AddRange(BitConverter.GetBytes(next_track_ID).Reverse());
        }
    }
    /// <summary>
    /// Writes a version-0 tkhd payload: five 32-bit fields, eight reserved bytes, four 16-bit
    /// fields, the nine-entry matrix, width and height. Counting version and flags that is 84
    /// bytes, so Length is 92.
    /// </summary>
    public class MP4Box_TrackHeaderBox : MP4BoxFull
    {
        public uint creation_time { get; set; }
        public uint modification_time { get; set; }
        public uint track_ID { get; set; }
        UInt32 reserved;
        public uint duration { get; set; }
        UInt32[] aui_reserved = new uint[2];
        short layer;
        short alternate_group;
        public short volume=0x0100;
        Int32[] matrix = {0x00010000,0,0,0,0x00010000,0,0,0,0x40000000};
        ushort reserved2;
        public uint width { get; set; }
        public uint height { get; set; }

        public MP4Box_TrackHeaderBox()
            : base("tkhd")
        {
            this.version = 0;
            // Sets the lowest three bits of the 24-bit flags field (last byte 0x07).
            this.flags = new byte[3]{0,0,0x7};
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(creation_time).Reverse());
            listData.AddRange(BitConverter.GetBytes(modification_time).Reverse()); 
            listData.AddRange(BitConverter.GetBytes(track_ID).Reverse()); 
            listData.AddRange(BitConverter.GetBytes(reserved).Reverse());
            listData.AddRange(BitConverter.GetBytes(duration).Reverse());
            foreach (UInt32 uItem in aui_reserved)
            {
                listData.AddRange(BitConverter.GetBytes(uItem).Reverse());
            }
            // layer, alternate_group, volume and reserved2 are 16-bit, adding two bytes each.
            listData.AddRange(BitConverter.GetBytes(layer).Reverse());
            listData.AddRange(BitConverter.GetBytes(alternate_group).Reverse());
            listData.AddRange(BitConverter.GetBytes(volume).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved2).Reverse()); 
            foreach (Int32 iItem in matrix)
            {
                listData.AddRange(BitConverter.GetBytes(iItem).Reverse());
            }
            listData.AddRange(BitConverter.GetBytes(width).Reverse());
            listData.AddRange(BitConverter.GetBytes(height).Reverse());

        }
    }
    /// <summary>
    /// Writes a version-0 mdhd payload of 4 + 16 + 2 + 2 = 24 bytes, so Length is 32.
    /// </summary>
    public class MP4Box_MediaHeaderBox : MP4BoxFull
    {
        public uint creation_time { get; set; }
        public uint modification_time { get; set; }
        public uint timescale { get; set; }
        public uint duration { get; set; }
        ushort pre_defined;
        ushort pad_language=5575;

        public MP4Box_MediaHeaderBox()
            : base("mdhd")
        {
            this.version = 0;
            this.flags = new byte[3];
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            
            listData.AddRange(BitConverter.GetBytes(creation_time).Reverse());
            listData.AddRange(BitConverter.GetBytes(modification_time).Reverse());
            listData.AddRange(BitConverter.GetBytes(timescale).Reverse());
            listData.AddRange(BitConverter.GetBytes(duration).Reverse());
            
            // pad_language is written before pre_defined, each as two big-endian bytes.
            listData.AddRange(BitConverter.GetBytes(pad_language).Reverse()); 
            listData.AddRange(BitConverter.GetBytes(pre_defined).Reverse());


        }
    }
    
    /// <summary>
    /// Writes the hdlr payload: header, pre_defined, four handler-type bytes, 12 reserved bytes,
    /// then the UTF-8 name and a zero byte. Example: name "abc" gives 4 + 4 + 4 + 12 + 4 = 28
    /// bytes, so Length is 36.
    /// </summary>
    public class MP4Box_HandlerBox : MP4BoxFull
    {
        /// <summary>
        /// Left at 0 unless sHandlerType is set, in which case four zero bytes are written.
        /// </summary>
        UInt32 handler_type { get; set; }
        public UInt32 pre_defined;  
        UInt32[] reserved = new UInt32[3];
        public string name {get;set;}
        public MP4Box_HandlerBox():base("hdlr")
        {
            this.version = 0;
            this.flags = new byte[3];
            name = "Mellavan Video Media Handler";
        }
        public string sHandlerType
        {
            get 
            {
                return System.Text.Encoding.UTF8.GetString(BitConverter.GetBytes(handler_type),0,4);
            }
            set 
            {
                if (value.Length != 4)
                {
                    throw new Exception("The handler type must have exactly 4 character.  The current one is: " + value);
                }
                // Packs the string's four bytes into a uint with BitConverter; PopulateData
                // unpacks them the same way, so they round-trip in string order.
                handler_type = BitConverter.ToUInt32(System.Text.Encoding.UTF8.GetBytes(value),0);
            }
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(pre_defined).Reverse());
            // Not reversed, because GetBytes returns the bytes in the order ToUInt32 read them,
            // whatever the machine byte order.
            listData.AddRange(BitConverter.GetBytes(handler_type));
            foreach (UInt32 uItem in reserved)
            {
                listData.AddRange(BitConverter.GetBytes(uItem).Reverse());
            }
            listData.AddRange(System.Text.Encoding.UTF8.GetBytes(name + '\0'));
        }
    }
    /// <summary>
    /// Writes a vmhd payload of 4 + 2 + 6 = 12 bytes, so Length is 20.
    /// </summary>
    public class MP4Box_VideoMediaHeaderBox : MP4BoxFull
    {
        ushort graphicsmode = 0;
        ushort[] opcolor = new ushort[3] {0,0,0};

        public MP4Box_VideoMediaHeaderBox()
            : base("vmhd")
        {
            this.version = 0;
            // Sets the lowest bit of the 24-bit flags field.
            this.flags[2] = 1;
        }
        
        public override void PopulateData()
        {
            base.PopulateData();

            listData.AddRange(BitConverter.GetBytes(graphicsmode).Reverse());
            foreach (ushort uItem in opcolor)
            {
                listData.AddRange(BitConverter.GetBytes(uItem).Reverse());
            }
        }
    }

    /// <summary>
    /// Writes an smhd payload of 4 + 2 + 2 = 8 bytes, so Length is 16.
    /// </summary>
    public class MP4Box_SoundMediaHeaderBox : MP4BoxFull
    {
        short balance;
        ushort reserved;

        public MP4Box_SoundMediaHeaderBox()
            : base("smhd")
        {
            this.version = 0;
            this.flags[2] = 0;
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(balance).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved).Reverse()); 
        }
    }

    /// <summary>
    /// Writes only the big-endian entry count after the header. Any entry boxes go in listChildren
    /// and are written after it; entry_count is not derived from them.
    /// </summary>
    public class MP4Box_DataReferenceBox : MP4BoxFull
    {
        uint _entry_count;
        public uint entry_count {get{return _entry_count;}set{_entry_count = value;}}
        public MP4Box_DataReferenceBox()
            : base("dref")
        {
            this.version = 0;
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(_entry_count).Reverse());
        }
    }
    /// <summary>
    /// Same layout as the data reference box: the header, then the count, with any sample entries
    /// supplied as children.
    /// </summary>
    public class MP4Box_SampleDescription : MP4BoxFull
    {
        uint _entry_count;
        public uint entry_count { get { return _entry_count; } set { _entry_count = value; } }

        public MP4Box_SampleDescription()
            : base("stsd")
        {
            this.version = 0;
        }
        
        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(_entry_count).Reverse());
        }
    }

    /// <summary>
    /// Writes six zero bytes, then the big-endian data_reference_index, 8 bytes in all; subclass
    /// fields follow.
    /// </summary>
    public class MP4BOX_SampleEntry : MP4Box
    {
        public MP4BOX_SampleEntry(string sType)
            : base(sType)
        {
        }
        public ushort data_reference_index { get; set; }
        byte[] reserved = { 0, 0, 0, 0, 0, 0 };

        public override void PopulateData()
        {
            base.PopulateData();
            foreach (byte b in reserved)
            {
                listData.Add(b);
            }
            listData.AddRange(BitConverter.GetBytes(data_reference_index).Reverse());
        }

    }
    /// <summary>
    /// Adds 20 bytes after the base 8, so the payload is 28 bytes and Length is 36 plus any
    /// children.
    /// </summary>
    public class MP4BOX_AudioSampleEntry : MP4BOX_SampleEntry
    {
        const ushort reserved = 0;
        ushort samplesize;
        ushort pre_defined;
        Int32[] areserved = new Int32[2] { 0, 0 };
        ushort channelcount = 2;
        /// <summary>
        /// 8000 in the upper 16 bits: 8000.0 in 16.16 fixed point.
        /// </summary>
        UInt32 samplerate = 8000 * 0x10000;
        
        public MP4BOX_AudioSampleEntry(string sType)
            : base(sType)
        {
        }

        public override void PopulateData()
        {
            base.PopulateData();
            foreach (Int32 i in areserved)
            {
                listData.AddRange(BitConverter.GetBytes(i).Reverse());
            }
            // Written in this order: channelcount (default 2), samplesize, pre_defined, reserved.
            listData.AddRange(BitConverter.GetBytes(channelcount).Reverse());
            listData.AddRange(BitConverter.GetBytes(samplesize).Reverse());
            listData.AddRange(BitConverter.GetBytes(pre_defined).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved).Reverse());
            listData.AddRange(BitConverter.GetBytes(samplerate).Reverse());
        }
    }
    /// <summary>
    /// Uses type "mp4a" and holds esds as a child, so the esds bytes follow the audio sample fields
    /// when written.
    /// </summary>
    public class MP4BOX_MP4AudioSampleEntry : MP4BOX_AudioSampleEntry
    {
        public MP4BOX_ESDBox esds = new MP4BOX_ESDBox();
        public MP4BOX_MP4AudioSampleEntry()
            : base("mp4a")
        {
            this.listChildren.Add(esds);
            // These fields are read only when the child is written, so they can still be changed
            // afterwards.
            esds.esDescriptor.ES_ID = 0;
            esds.esDescriptor.streamDependenceFlag = false;
            esds.esDescriptor.URL_Flag = false;
            esds.esDescriptor.slConfigDescr.predefined = 2;
            esds.esDescriptor.OCRstreamFlag = false;
            esds.esDescriptor.OCR_ES_Id = 0;
        }

    }
    /// <summary>
    /// Adds 70 bytes after the base 8, so the payload is 78 bytes and Length is 86 plus any
    /// children.
    /// </summary>
    public class MP4BOX_VisualSampleEntry:MP4BOX_SampleEntry
    {
        const ushort reserved1=0;
        ushort pre_defined1;
        const UInt32 reserved2 = 0;
        UInt32[] pre_defined_array = new UInt32[3] {0,0,0};
        public ushort width { get; set; }
        public ushort height { get; set; }
        /// <summary>
        /// 72 in the upper 16 bits: 72.0 in 16.16 fixed point.
        /// </summary>
        UInt32 horizresolution = 72 * 0x10000;
        UInt32 vertresolution = 72 * 0x10000;
        ushort frame_count = 1;
        byte[] _compressorname = new byte[32];  //total 32 bytes, the first byte record the length, the rest is the data area
        /// <summary>
        /// 0x18 is 24.
        /// </summary>
        ushort depth = 0x18;
        /// <summary>
        /// -1 as a short is written as 0xFF 0xFF.
        /// </summary>
        short pre_defined2 = -1;

        public MP4BOX_VisualSampleEntry(string sType)
            : base(sType)
        {
        }
        /// <summary>
        /// The setter zeroes all 32 bytes, stores the UTF-8 byte count at index 0 and copies the
        /// bytes from index 1. Example: "abc" gives 3, 'a', 'b', 'c', then 28 zeros.
        /// </summary>
        public string compressorname
        {
            get 
            {
                return System.Text.Encoding.UTF8.GetString(_compressorname, 1, _compressorname.Length-1);
            }
            set 
            {
                if (value.Length >= 31)
                {
                    throw new Exception("The compressorname must have less than 31 characters.  The current one is: " + value);
                }
                byte[] temp = System.Text.Encoding.UTF8.GetBytes(value);
                Array.Clear(_compressorname, 0, _compressorname.Length);
                _compressorname[0] = (byte)temp.Length;
                temp.CopyTo(_compressorname,1);
            }
        }


        public override void PopulateData()
        {
            base.PopulateData();
            listData.AddRange(BitConverter.GetBytes(pre_defined1).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved1).Reverse());
            foreach (UInt32 u in pre_defined_array)
            {
                listData.AddRange(BitConverter.GetBytes(u).Reverse());
            }
            listData.AddRange(BitConverter.GetBytes(width).Reverse());
            listData.AddRange(BitConverter.GetBytes(height).Reverse());
            listData.AddRange(BitConverter.GetBytes(horizresolution).Reverse());
            listData.AddRange(BitConverter.GetBytes(vertresolution).Reverse());
            listData.AddRange(BitConverter.GetBytes(reserved2).Reverse());
            listData.AddRange(BitConverter.GetBytes(frame_count).Reverse());
            // All 32 bytes are written, whatever the name length.
            foreach (byte b in _compressorname)
            {
                listData.Add(b);
            }
            listData.AddRange(BitConverter.GetBytes(depth).Reverse());
            listData.AddRange(BitConverter.GetBytes(pre_defined2).Reverse());
        }
    }
}
