/*
 * Serializes MPEG-4 descriptors as a tag byte, a variable-length size and a payload. Subclasses
 * fill listData in PopulateData. OutputData calls PopulateData and adds the tag and size in front.
 * The result can be embedded in a parent's payload, as ES_Descriptor does with its decoder and SL
 * config descriptors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CommonCS
{
    public abstract class BaseDescriptor
    {
        public byte tag;
        public BaseDescriptor(byte bTag)
        {
            tag = bTag;
        }
        protected List<byte> listData = new List<byte>();

        public virtual void PopulateData()
        {
            listData.Clear();
        }
        /// <summary>
        /// Encodes the payload length in 7-bit groups, most significant first, with 0x80 set on
        /// every byte but the last. Example: 200 becomes 0x81 0x48; 20000 becomes 0x81 0x9C 0x20;
        /// lengths under 128 take one byte.
        /// </summary>
        public List<byte> OutputData()
        {
            List<byte> result = new List<byte>();
            PopulateData();
            result.Add(tag);
            List<byte> sizeData = new List<byte>();
            uint uiLength = (uint)listData.Count();
            while (uiLength / 0x80u > 0)
            {
                byte bTemp = (byte)(uiLength % 0x80u);
                // The first group found is the lowest one, which ends the size, so it alone keeps
                // the high bit clear.
                if (sizeData.Count > 0)
                {
                    bTemp = (byte)(0x80 | bTemp);
                }
                sizeData.Insert(0, bTemp);
                uiLength = uiLength / 0x80u;
            }

            // What remains is the top group; it gets the continuation bit only if lower groups
            // follow it.
            sizeData.Insert(0, (byte)(sizeData.Count > 0 ? (0x80u | uiLength) : uiLength));
            result.AddRange(sizeData);
            result.AddRange(listData);
            return result;
        }

    }
    public class DecoderSpecificInfo : BaseDescriptor
    {
        const byte DecSpecificInfoTag = 0x05;
        List<byte> listDecoderSpecificInfoData = new List<byte>();
        public DecoderSpecificInfo()
            : base(DecSpecificInfoTag)
        { }
        /// <summary>
        /// Data accumulates across calls and is copied into listData on every output; nothing here
        /// removes it.
        /// </summary>
        public void AddData(IEnumerable<byte> data)
        {
            this.listDecoderSpecificInfoData.AddRange(data);
        }
        public override void PopulateData()
        {
            base.PopulateData();
            this.listData.AddRange(listDecoderSpecificInfoData);
        }
    }
    public class ProfileLevelIndicationIndexDescriptor : BaseDescriptor
    {
        const byte profileLevelIndicationIndexDescrTag = 0x14;
        public byte profileLevelIndicationIndex;
        public ProfileLevelIndicationIndexDescriptor()
            : base(profileLevelIndicationIndexDescrTag)
        { }
        public override void PopulateData()
        {
            base.PopulateData();
            this.listData.Add(profileLevelIndicationIndex);
        }
    }
    public class ES_Descriptor : BaseDescriptor
    {
        public const byte ES_DescrTag = 0x03;
        public DecoderConfigDescriptor decConfigDescr = new DecoderConfigDescriptor();
        public SLConfigDescriptor slConfigDescr = new SLConfigDescriptor();
        public ES_Descriptor()
            : base(ES_DescrTag)
        { }
        public ushort ES_ID { get; set; }
        public bool streamDependenceFlag { get; set; }
        public bool URL_Flag { get; set; }
        public bool OCRstreamFlag { get; set; }
        public byte streamPriority { get; set; }

        public ushort dependsOn_ES_ID { get; set; }
        public string URLstring { get; set; }
        byte URLlength;
        public ushort OCR_ES_Id { get; set; }
        public override void PopulateData()
        {
            base.PopulateData();
            this.listData.AddRange(BitConverter.GetBytes(ES_ID).Reverse());
            // Packs three flags into bits 7–5 and the low five bits of streamPriority. Example:
            // dependence set with priority 3 gives 0x83.
            byte bData = (byte)((streamDependenceFlag ? 0x1 : 0x0) << 7);
            bData = (byte)(bData | ((URL_Flag ? 0x1 : 0x0) << 6));
            bData = (byte)(bData | ((OCRstreamFlag ? 0x1 : 0x0) << 5));
            bData = (byte)(bData | (streamPriority & 0x1F));
            listData.Add(bData);
            if (streamDependenceFlag)
            {
                listData.AddRange(BitConverter.GetBytes(dependsOn_ES_ID).Reverse());
            }
            if (URL_Flag)
            {
                // Needs a non-null URLstring. The length byte counts the UTF-8 bytes written.
                byte[] ab = System.Text.Encoding.UTF8.GetBytes(URLstring);
                URLlength = (byte)ab.Length;
                listData.Add(URLlength);
                listData.AddRange(ab);
            }
            if (OCRstreamFlag)
            {
                listData.AddRange(BitConverter.GetBytes(OCR_ES_Id).Reverse());
            }
            // The nested descriptors always follow any optional fields, each with its own tag and
            // size.
            listData.AddRange(decConfigDescr.OutputData());
            listData.AddRange(slConfigDescr.OutputData());
        }
    }
}
