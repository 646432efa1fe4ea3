/*
 * Parses Intel HEX text from a StreamReader one record per call, returning each decoded record in
 * a Single_line_memory with an IHexErrors status. Read_intel_hex keeps a base address between
 * calls. Segment and linear address records update that base and are consumed without being
 * returned, so callers receive only data, end and start records, with data addresses already
 * offset. Records must be read in file order for that offset to be correct.
 */
using System;
using System.IO;

namespace hexfile_reader
{
    public enum IHexErrors { IHEX_OK = 0, IHEX_ERROR_FILE, IHEX_ERROR_EOF, IHEX_ERROR_INVALID_RECORD, IHEX_ERROR_INVALID_ARGUMENTS, IHEX_ERROR_NEWLINE };
    public enum e_record_type { start_record, data_record, add_offset, end_record };

    public struct Single_line_memory
    {
        public UInt32 Address;
        public UInt32 length;
        public byte [] Data;
        public e_record_type record_type;
    };

    public class Read_intel_hex
    {
        /// <summary>
        /// Base added to every data record's 16-bit address; starts at zero and persists across
        /// read_line calls until the next address record replaces it.
        /// </summary>
        private UInt32 Add_segment_start;
        System.IO.StreamReader in_file;

        public Read_intel_hex(System.IO.StreamReader in_file) { this.in_file = in_file; }

        public IHexErrors read_line(out Single_line_memory result)
        {
            string line;
            // result is an out parameter, so every field is set up front to satisfy definite
            // assignment on all return paths, including error returns.
            result.record_type = e_record_type.data_record;
            result.Data = null;
            result.Address = 0;
            result.length = 0;


            try
            {
                while (true)
                {
                    line = in_file.ReadLine();
                    // A null or empty line gives EOF only if the stream is exhausted; a blank line
                    // mid-file stops reading with a file error.
                    if ((line == null) || (line.Length == 0))
                        return in_file.EndOfStream ? IHexErrors.IHEX_ERROR_EOF : IHexErrors.IHEX_ERROR_FILE;
                    line = line.TrimEnd(new char[] { ' ', '\r', '\n', '\t' });

                    // Eleven characters is the smallest record: colon, length (2), address (4),
                    // type (2) and checksum (2).
                    if(line.Length < 11)
                        return IHexErrors.IHEX_ERROR_FILE;

                    if (line[0] != ':')
                        return IHexErrors.IHEX_ERROR_INVALID_RECORD;

                    UInt32 length = Convert.ToUInt32(line.Substring(1, 2), 16);
                    UInt32 Address = Convert.ToUInt32(line.Substring(3, 4), 16);
                    UInt32 Record_type = Convert.ToUInt32(line.Substring(7, 2), 16);
                    UInt32 checksum = Convert.ToUInt32(line.Substring(line.Length - 2, 2), 16);

                    // For example, length 0x10 means 16 data bytes, so 32 hex characters plus 11
                    // gives 43.
                    if ((length * 2 + 11) != line.Length)
                        return IHexErrors.IHEX_ERROR_INVALID_RECORD;

                    UInt32 checksum_test = 0;

                    // Sums every byte pair after the colon, including the checksum itself; a valid
                    // record's sum has a low byte of zero.
                    for (int i = 1; i < line.Length; i+=2)
                        checksum_test += Convert.ToUInt32(line.Substring(i, 2), 16);

                    if ((0xff & checksum_test) != 0)
                        return IHexErrors.IHEX_ERROR_INVALID_RECORD;

                    switch (Record_type)
                    {
                        case 0x00:
                            result.record_type = e_record_type.data_record;
                            result.Address = Address + this.Add_segment_start;
                            result.length = length;
                            result.Data = new byte[length];
                            for (int i = 0; i < length; i++)
                                result.Data[i] = Convert.ToByte(line.Substring(9 + 2 * i, 2), 16); break;

                        case 0x01:
                            if (length != 0 || Address != 0)
                                return IHexErrors.IHEX_ERROR_INVALID_RECORD;
                            result.record_type = e_record_type.end_record;

                            break;

                        case 0x02:
                            if (length != 2 || Address != 0)
                                return IHexErrors.IHEX_ERROR_INVALID_RECORD;
                            result.record_type = e_record_type.add_offset;
                            // The segment base is the value times 16, so 0x1200 becomes 0x12000.
                            this.Add_segment_start = Convert.ToUInt32(line.Substring(9, 4), 16) << 4;

                            break;

                        case 0x03:
                        case 0x05:
                            result.record_type = e_record_type.start_record;
                            break;

                        case 0x04:
                            if (length != 2 || Address != 0)
                                return IHexErrors.IHEX_ERROR_INVALID_RECORD;
                            result.record_type = e_record_type.add_offset;
                            // The linear base is the value shifted into the upper 16 bits, so
                            // 0x0800 becomes 0x08000000.
                            this.Add_segment_start = Convert.ToUInt32(line.Substring(9, 4), 16) << 16;

                            break;

                        default: return IHexErrors.IHEX_ERROR_FILE;
                    }

                    // Address records loop back to read the next line instead of returning.
                    if(result.record_type != e_record_type.add_offset)
                        return IHexErrors.IHEX_OK;
                }
            }
            catch
            {
                // Any exception from reading or conversion, such as a non-hex digit, is reported
                // as a file error.
                return IHexErrors.IHEX_ERROR_FILE;
            }
        }
    }
}
