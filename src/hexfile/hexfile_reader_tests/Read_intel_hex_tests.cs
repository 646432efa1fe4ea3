/*
 * Xunit tests feed Intel HEX text to Read_intel_hex from memory and compare a transcript of every
 * record read, plus the final result code, against an expected string; each test goes through the
 * Read_all helper.
 */
using System;
using System.IO;
using System.Text;
using hexfile_reader;
using Xunit;

namespace hexfile_reader_tests
{
    public class Read_intel_hex_tests
    {
        static string Read_all(string text)
        {
            Read_intel_hex reader = new Read_intel_hex(new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes(text))));
            string records = "";
            Single_line_memory result;
            IHexErrors error;

            // Each record adds a line of type, unpadded hex address, length and data, and the
            // stopping code is appended last with no newline.
            while ((error = reader.read_line(out result)) == IHexErrors.IHEX_OK)
                records += result.record_type + " " + result.Address.ToString("X") + " " + result.length + " " + (result.Data == null ? "" : Convert.ToHexString(result.Data)) + "\n";
            return records + error;
        }

        [Fact]
        public void Data_records_come_back_with_address_and_bytes()
        {
            Assert.Equal("data_record 30 3 02337A\ndata_record 100 2 AABB\nIHEX_ERROR_EOF", Read_all(":0300300002337A1E\n:02010000AABB98"));
        }

        [Fact]
        public void Address_records_shift_the_data_records_after_them()
        {
            // Segment base 0x1000 times 16 plus offset 0x100 gives 10100; linear base 0x0800
            // shifted left 16 bits plus 0x100 gives 8000100.
            Assert.Equal("data_record 10100 2 AABB\ndata_record 8000100 2 AABB\nIHEX_ERROR_EOF", Read_all(":020000021000EC\n:02010000AABB98\n:020000040800F2\n:02010000AABB98"));
        }

        [Fact]
        public void End_record_then_end_of_input()
        {
            // The end record gives one line, and the next read reports end of input.
            Assert.Equal("end_record 0 0 \nIHEX_ERROR_EOF", Read_all(":00000001FF\n"));
        }

        [Fact]
        public void Start_address_records_come_back_as_start_records()
        {
            Assert.Equal("start_record 0 0 \nstart_record 0 0 \ndata_record 100 2 AABB\nIHEX_ERROR_EOF", Read_all(":0400000300003800C1\n:04000005080001C12D\n:02010000AABB98"));
        }

        /// <summary>
        /// Invalid-record cases are a bad start character, a wrong checksum and a length with no
        /// data byte; file-error cases are a truncated checksum, type 06 and a non-hex digit.
        /// </summary>
        [Theory]
        [InlineData("?00000001FF", "IHEX_ERROR_INVALID_RECORD")]
        [InlineData(":00000001FE", "IHEX_ERROR_INVALID_RECORD")]
        [InlineData(":01000001FE", "IHEX_ERROR_INVALID_RECORD")]
        [InlineData(":00000001F", "IHEX_ERROR_FILE")]
        [InlineData(":00000006FA", "IHEX_ERROR_FILE")]
        [InlineData(":00000001FG", "IHEX_ERROR_FILE")]
        public void Malformed_lines_return_their_error(string line, string error)
        {
            Assert.Equal(error, Read_all(line));
        }
    }
}
