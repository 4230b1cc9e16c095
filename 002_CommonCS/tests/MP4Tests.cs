/*
 * Tests the byte layout of the MP4 box writers. Each test builds a tree of box objects, Write
 * serializes them back to back, and Walk parses the bytes again by 32-bit size and four-character
 * type, descending into the containers named and noting each box's offset under its path. The
 * assertions then read big-endian fields at fixed offsets from those positions. Other checks cover
 * sample-size tables, fragment boxes, the elementary stream descriptors, and boxes that must
 * throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace CommonCS.Tests
{
    public class MP4Tests
    {
        /// <summary>
        /// Boxes are written in the order given with no gap, so the first starts at offset 0.
        /// </summary>
        static byte[] Write(params MP4Box[] aBoxes)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                foreach (MP4Box box in aBoxes)
                    box.Write(ms);
                return ms.ToArray();
            }
        }

        static uint ReadUInt32(byte[] ab, int i)
        {
            // Big-endian read: bytes 00 00 02 00 give 512.
            return (uint)(ab[i] << 24 | ab[i + 1] << 16 | ab[i + 2] << 8 | ab[i + 3]);
        }

        /// <summary>
        /// Walks the boxes as a reader would, by size and type, into the containers named, and gives
        /// "path@offset" for each box. Sizes that overrun their parent fail the walk.
        /// </summary>
        static List<string> Walk(byte[] ab, int iStart, int iEnd, string sParent, ISet<string> setContainers, Dictionary<string, int> dictOffsets)
        {
            List<string> list = new List<string>();
            int i = iStart;
            while (i < iEnd)
            {
                uint uiSize = ReadUInt32(ab, i);
                string sType = Encoding.ASCII.GetString(ab, i + 4, 4);
                // A size under 8 cannot hold its own header, and one past iEnd spills out of the
                // parent; either fails the walk.
                Assert.True(uiSize >= 8 && i + uiSize <= iEnd, sType + " overruns its parent");
                string sPath = sParent + "/" + sType;
                list.Add(sPath);
                // If a path occurs twice, the later offset replaces the earlier one.
                dictOffsets[sPath] = i;
                // Children are read from just after the 8-byte header, so only boxes whose
                // children start there may be listed.
                if (setContainers.Contains(sType))
                    list.AddRange(Walk(ab, i + 8, i + (int)uiSize, sPath, setContainers, dictOffsets));
                i += (int)uiSize;
            }
            // The children must fill the parent exactly; leftover bytes shorter than a header fail
            // here.
            Assert.Equal(iEnd, i);
            return list;
        }

        [Fact]
        public void MovieWithTrackIsWrittenAsABoxTree()
        {
            // ftyp comes to 24 bytes: 8 header, 4 brand, 4 minor version and 4 per compatible
            // brand.
            FileTypeBox ftyp = new FileTypeBox { sMajorBrand = "isom", minor_version = 512 };
            ftyp.compatible_brands.AddRange(new[] { "isom", "avc1" });

            MP4Box moov = new MP4Box("moov");
            moov.listChildren.Add(new MP4Box_MovieHeader { timescale = 1000, duration = 2000, next_track_ID = 2 });
            MP4Box trak = new MP4Box("trak");
            moov.listChildren.Add(trak);
            // Width and height are 16.16 fixed point, so 640 is written as 640 << 16.
            trak.listChildren.Add(new MP4Box_TrackHeaderBox { track_ID = 1, width = 640u << 16, height = 480u << 16 });
            MP4Box mdia = new MP4Box("mdia");
            trak.listChildren.Add(mdia);
            mdia.listChildren.Add(new MP4Box_MediaHeaderBox { timescale = 90000 });
            mdia.listChildren.Add(new MP4Box_HandlerBox { sHandlerType = "vide", name = "Video" });
            MP4Box minf = new MP4Box("minf");
            mdia.listChildren.Add(minf);
            minf.listChildren.Add(new MP4Box_VideoMediaHeaderBox());
            MP4Box dinf = new MP4Box("dinf");
            MP4Box_DataReferenceBox dref = new MP4Box_DataReferenceBox { entry_count = 1 };
            MP4BoxFull url = new MP4BoxFull("url ");
            // Sets the lowest flag bit, which in a url entry marks the media as in the same file.
            url.flags[2] = 1;
            dref.listChildren.Add(url);
            dinf.listChildren.Add(dref);
            minf.listChildren.Add(dinf);
            MP4Box stbl = new MP4Box("stbl");
            minf.listChildren.Add(stbl);
            MP4Box_SampleDescription stsd = new MP4Box_SampleDescription { entry_count = 1 };
            AVCSampleEntry avc1 = new AVCSampleEntry { width = 640, height = 480, data_reference_index = 1, compressorname = "h264" };
            avc1.config.AVCConfig.AVCProfileIndication = 66;
            avc1.config.AVCConfig.listSPS.Add(new List<byte> { 0x67, 0x42 });
            avc1.config.AVCConfig.listPPS.Add(new List<byte> { 0x68 });
            avc1.mp4Bitrate = new MP4BOX_MPEG4BitRateBox { avgBitrate = 500000 };
            stsd.listChildren.Add(avc1);
            stbl.listChildren.Add(stsd);
            MP4BOX_TimeToSampleBox stts = new MP4BOX_TimeToSampleBox();
            stts.listTimeToSample.Add(new TimeToSample { sample_count = 2, sample_delta = 3000 });
            stbl.listChildren.Add(stts);
            MP4BOX_SyncSampleBox stss = new MP4BOX_SyncSampleBox();
            stss.listSampleNumber.Add(1);
            stbl.listChildren.Add(stss);
            MP4BOX_SampleSizeBox stsz = new MP4BOX_SampleSizeBox { sample_count = 2 };
            // The sizes 4 and 2 add up to the six bytes placed in mdat.
            stsz.listSampleSize.AddRange(new uint[] { 4, 2 });
            stbl.listChildren.Add(stsz);
            MP4BOX_SampleToChunkBox stsc = new MP4BOX_SampleToChunkBox();
            // Both samples sit in chunk 1, so stco needs one offset.
            stsc.listSampleToChunk.Add(new SampleToChunk { first_chunk = 1, samples_per_chunk = 2, sample_description_index = 1 });
            stbl.listChildren.Add(stsc);
            MP4BOX_ChunkOffsetBox stco = new MP4BOX_ChunkOffsetBox();
            stbl.listChildren.Add(stco);
            MP4BOX_MediaDataBox mdat = new MP4BOX_MediaDataBox();
            mdat.listMediaData.AddRange(new byte[] { 1, 2, 3, 4, 5, 6 });
            // The chunk starts right after the mdat header; the entry is in place before moov is measured.
            stco.listChunkOffset.Add(0);
            // With ftyp at 24 bytes, the offset is 24 + moov size + 8, the first of the six data
            // bytes; the last assertion reads it back.
            stco.listChunkOffset[0] = ftyp.Length + moov.Length + 8;

            byte[] ab = Write(ftyp, moov, mdat);

            Dictionary<string, int> dict = new Dictionary<string, int>();
            // stsd and dref are left out of the set because their children follow version, flags
            // and an entry count, not the bare header.
            List<string> listPaths = Walk(ab, 0, ab.Length, "", new HashSet<string> { "moov", "trak", "mdia", "minf", "dinf", "stbl" }, dict);
            Assert.Equal(new[] { "/ftyp", "/moov", "/moov/mvhd", "/moov/trak", "/moov/trak/tkhd", "/moov/trak/mdia", "/moov/trak/mdia/mdhd",
                "/moov/trak/mdia/hdlr", "/moov/trak/mdia/minf", "/moov/trak/mdia/minf/vmhd", "/moov/trak/mdia/minf/dinf",
                "/moov/trak/mdia/minf/dinf/dref", "/moov/trak/mdia/minf/stbl", "/moov/trak/mdia/minf/stbl/stsd", "/moov/trak/mdia/minf/stbl/stts",
                "/moov/trak/mdia/minf/stbl/stss", "/moov/trak/mdia/minf/stbl/stsz", "/moov/trak/mdia/minf/stbl/stsc",
                "/moov/trak/mdia/minf/stbl/stco", "/mdat" }, listPaths.ToArray());

            // ftyp: brand, big-endian minor version, compatible brands.
            Assert.Equal(24u, ReadUInt32(ab, 0));
            Assert.Equal("isom", Encoding.ASCII.GetString(ab, 8, 4));
            Assert.Equal(512u, ReadUInt32(ab, 12));
            Assert.Equal("isomavc1", Encoding.ASCII.GetString(ab, 16, 8));

            int iMvhd = dict["/moov/mvhd"];
            // Version-0 mvhd is 108 bytes; after the 8-byte header, 4 of version/flags and two
            // 4-byte times, timescale is at 20, duration at 24, and next_track_ID fills the last 4
            // bytes at 104.
            Assert.Equal(108u, ReadUInt32(ab, iMvhd));
            Assert.Equal(1000u, ReadUInt32(ab, iMvhd + 20));
            Assert.Equal(2000u, ReadUInt32(ab, iMvhd + 24));
            Assert.Equal(2u, ReadUInt32(ab, iMvhd + 104));

            int iTkhd = dict["/moov/trak/tkhd"];
            Assert.Equal(92u, ReadUInt32(ab, iTkhd));
            // The low flags byte is 7 (enabled, in movie, in preview) although the test sets no
            // flags.
            Assert.Equal(7, ab[iTkhd + 11]);
            Assert.Equal(1u, ReadUInt32(ab, iTkhd + 20));
            // track_ID sits at 20 and width at 84, both after fields the test leaves at their
            // defaults.
            Assert.Equal(640u << 16, ReadUInt32(ab, iTkhd + 84));

            int iMdhd = dict["/moov/trak/mdia/mdhd"];
            // mdhd is 32 bytes, with timescale at 20 as in mvhd.
            Assert.Equal(32u, ReadUInt32(ab, iMdhd));
            Assert.Equal(90000u, ReadUInt32(ab, iMdhd + 20));

            int iHdlr = dict["/moov/trak/mdia/hdlr"];
            // The handler type follows version/flags and 4 pre-defined bytes; the name follows 12
            // reserved bytes and ends with a zero byte.
            Assert.Equal("vide", Encoding.ASCII.GetString(ab, iHdlr + 16, 4));
            Assert.Equal("Video\0", Encoding.ASCII.GetString(ab, iHdlr + 32, 6));

            // stsd holds one avc1 entry: 86 bytes, then avcC and btrt.
            int iStsd = dict["/moov/trak/mdia/minf/stbl/stsd"];
            // The entry count follows version/flags, and the first entry starts at 16.
            Assert.Equal(1u, ReadUInt32(ab, iStsd + 12));
            int iAvc1 = iStsd + 16;
            Assert.Equal("avc1", Encoding.ASCII.GetString(ab, iAvc1 + 4, 4));
            // Width is at 32 in the entry: 8 header, 6 reserved, 2 data reference index, 16
            // pre-defined and reserved.
            Assert.Equal(640, ab[iAvc1 + 32] << 8 | ab[iAvc1 + 33]);
            // The compressor name field starts with a length byte, 4, and then the text; the
            // entry's fixed part ends at 86.
            Assert.Equal(4, ab[iAvc1 + 50]);
            Assert.Equal("h264", Encoding.ASCII.GetString(ab, iAvc1 + 51, 4));
            int iAvcC = iAvc1 + 86;
            Assert.Equal("avcC", Encoding.ASCII.GetString(ab, iAvcC + 4, 4));
            // avcC payload: version 1, profile 66, two zero bytes, a zero byte, SPS count 1 with
            // 16-bit length 2 and its bytes, then PPS count 1 with length 1 and its byte.
            Assert.Equal(new byte[] { 1, 66, 0, 0, 0, 1, 0, 2, 0x67, 0x42, 1, 0, 1, 0x68 }, ab.Skip(iAvcC + 8).Take(14).ToArray());
            // btrt follows avcC, so its offset is found from avcC's size.
            int iBtrt = iAvcC + (int)ReadUInt32(ab, iAvcC);
            Assert.Equal("btrt", Encoding.ASCII.GetString(ab, iBtrt + 4, 4));
            // btrt: 8 header, buffer size 4, max bitrate 4, then avgBitrate at 16, ending at 20.
            Assert.Equal(500000u, ReadUInt32(ab, iBtrt + 16));
            // stsd ends where btrt ends, which shows that avc1's size includes both child boxes.
            Assert.Equal((uint)(iBtrt + 20 - iStsd), ReadUInt32(ab, iStsd));

            int iStsz = dict["/moov/trak/mdia/minf/stbl/stsz"];
            // After version/flags, sample_size 0 means a table follows: count 2, then 4 and 2.
            Assert.Equal(new uint[] { 0, 2, 4, 2 }, Enumerable.Range(0, 4).Select(k => ReadUInt32(ab, iStsz + 12 + 4 * k)).ToArray());
            int iStco = dict["/moov/trak/mdia/minf/stbl/stco"];
            uint uiChunk = ReadUInt32(ab, iStco + 16);
            // mdat is written last, so everything from the chunk offset to the end is its payload.
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, ab.Skip((int)uiChunk).ToArray());
        }

        [Fact]
        public void SampleSizeTableMustMatchTheCount()
        {
            MP4BOX_SampleSizeBox stsz = new MP4BOX_SampleSizeBox { sample_count = 3 };
            stsz.listSampleSize.Add(10);
            // Three samples with one size fail on write; Assert.Throws wants exactly
            // System.Exception, not a subclass.
            Assert.Throws<Exception>(() => Write(stsz));
            // A fixed size writes no table at all.
            stsz.sample_size = 10;
            // 20 = 8 header + 4 version/flags + 4 sample_size + 4 sample_count.
            Assert.Equal(20, Write(stsz).Length);
            // A type longer than four characters is rejected at construction, and a box built with
            // no type fails on write.
            Assert.Throws<Exception>(() => new MP4Box("toolong"));
            Assert.Throws<Exception>(() => new MP4Box().Write(new MemoryStream()));
        }

        [Fact]
        public void FragmentWithTrackRun()
        {
            MP4Box mvex = new MP4Box("mvex");
            // In trex's default flags, sample_is_depended_on 1 lands in the top two bits of the
            // second byte (0x40) and the difference-sample flag in its lowest bit, giving 0x41.
            mvex.listChildren.Add(new MP4BOX_TrackExtendsBox { track_ID = 1, default_sample_description_index = 1, sample_is_depended_on = 1, sample_is_difference_sample = true });

            MP4Box moof = new MP4Box("moof");
            moof.listChildren.Add(new MP4BOX_MovieFragmentHeaderBox { sequence_number = 7 });
            MP4Box traf = new MP4Box("traf");
            moof.listChildren.Add(traf);
            MP4BOX_TrackFragmentHeaderBox tfhd = new MP4BOX_TrackFragmentHeaderBox { track_ID = 1, default_sample_duration = 3000, default_sample_flags = 0x01010000 };
            // 0x28 is 0x08 (default duration present) plus 0x20 (default flags present), so tfhd
            // comes to 24 bytes: 16 of header, version/flags and track_ID, then those two fields.
            tfhd.flags[2] = 0x28;
            traf.listChildren.Add(tfhd);
            MP4BOX_TrackRunBox trun = new MP4BOX_TrackRunBox { sample_count = 2, data_offset = 1234 };
            trun.flags[1] = 0x02;
            // Flags 0x000201 mean a data offset (0x01) and a size for each sample (0x200).
            trun.flags[2] = 0x01;
            trun.listSampleRun.Add(new SampleRun { sample_size = 100 });
            trun.listSampleRun.Add(new SampleRun { sample_size = 50 });
            traf.listChildren.Add(trun);

            byte[] ab = Write(mvex, moof);
            Dictionary<string, int> dict = new Dictionary<string, int>();
            Assert.Equal(new[] { "/mvex", "/mvex/trex", "/moof", "/moof/mfhd", "/moof/traf", "/moof/traf/tfhd", "/moof/traf/trun" },
                Walk(ab, 0, ab.Length, "", new HashSet<string> { "mvex", "moof", "traf" }, dict).ToArray());

            int iTrex = dict["/mvex/trex"];
            Assert.Equal(32u, ReadUInt32(ab, iTrex));
            Assert.Equal(new byte[] { 0x00, 0x41, 0, 0 }, ab.Skip(iTrex + 28).Take(4).ToArray());
            // mfhd holds the sequence number after version/flags.
            Assert.Equal(7u, ReadUInt32(ab, dict["/moof/mfhd"] + 12));
            int iTfhd = dict["/moof/traf/tfhd"];
            Assert.Equal(24u, ReadUInt32(ab, iTfhd));
            Assert.Equal(3000u, ReadUInt32(ab, iTfhd + 16));
            Assert.Equal(0x01010000u, ReadUInt32(ab, iTfhd + 20));
            int iTrun = dict["/moof/traf/trun"];
            // k = 0 reads the size at 0, then k = 1 to 5 read offsets 8 to 24: version/flags,
            // sample count, data offset and the two sizes, 28 bytes in all.
            Assert.Equal(new uint[] { 28, 0x00000201, 2, 1234, 100, 50 }, Enumerable.Range(0, 6).Select(k => ReadUInt32(ab, iTrun + (k == 0 ? 0 : 4 + 4 * k))).ToArray());
        }

        [Fact]
        public void ElementaryStreamDescriptorsNestWithTheirSizes()
        {
            MP4BOX_MP4AudioSampleEntry mp4a = new MP4BOX_MP4AudioSampleEntry { data_reference_index = 1 };
            ES_Descriptor es = mp4a.esds.esDescriptor;
            es.ES_ID = 2;
            es.streamPriority = 33;
            es.decConfigDescr.objectTypeIndication = 0x40;
            es.decConfigDescr.streamType = 5;
            es.decConfigDescr.bufferSizeDB = 0x00012345;
            es.decConfigDescr.maxBitrate = 128000;
            DecoderSpecificInfo dsi = new DecoderSpecificInfo();
            dsi.AddData(new byte[] { 0x12, 0x10 });
            es.decConfigDescr.listDecoderSpecificInfo.Add(dsi);
            es.decConfigDescr.listprofileLevelIndicationIndexDescr.Add(new ProfileLevelIndicationIndexDescriptor { profileLevelIndicationIndex = 9 });

            byte[] ab = Write(mp4a);
            Assert.Equal("mp4a", Encoding.ASCII.GetString(ab, 4, 4));
            // Offset 25 ends the channel count and 32 starts the 16.16 sample rate; the writer
            // gives 2 channels and 8000 Hz without the test setting them.
            Assert.Equal(2, ab[25]);
            Assert.Equal(8000u << 16, ReadUInt32(ab, 32));
            int iEsds = 36;
            Assert.Equal("esds", Encoding.ASCII.GetString(ab, iEsds + 4, 4));
            // esds is last, so its size runs to the end of the array.
            Assert.Equal((uint)(ab.Length - iEsds), ReadUInt32(ab, iEsds));
            // After version/flags: ES_Descriptor (tag 3, 28 bytes) with ES_ID 2 and a flags byte
            // in which only the low five bits of priority 33 remain, giving 1. Inside it,
            // DecoderConfig (tag 4, 20 bytes) packs stream type 5 as 5 << 2 plus a reserved 1 into
            // 0x15, then a 3-byte buffer size and max bitrate 0x0001F400 = 128000. SLConfig (tag
            // 6) holds 2.
            Assert.Equal(new byte[] {
                0x03, 28, 0x00, 0x02, 0x01,
                    0x04, 20, 0x40, 0x15, 0x01, 0x23, 0x45, 0x00, 0x01, 0xF4, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x05, 2, 0x12, 0x10,
                        0x14, 1, 9,
                    0x06, 1, 0x02 }, ab.Skip(iEsds + 12).ToArray());

            // A payload of 300 bytes takes a two-byte size.
            DecoderSpecificInfo dsiLong = new DecoderSpecificInfo();
            dsiLong.AddData(new byte[300]);
            // 300 is written 7 bits at a time: 300 >> 7 = 2 with the continuation bit gives 0x82,
            // then 300 & 0x7F = 44 = 0x2C.
            Assert.Equal(new byte[] { 0x05, 0x82, 0x2C }, dsiLong.OutputData().Take(3).ToArray());
        }
    }
}
