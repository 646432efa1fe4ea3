/*
 * Dumps the Intel HEX file named by the first argument, one record per line, then prints the code
 * that stopped reading.
 */
using System;
using System.IO;
using hexfile_reader;

namespace hexfile_example
{
    class Program
    {
        static void Main(string[] args)
        {
            Read_intel_hex reader = new Read_intel_hex(new StreamReader(args[0]));
            Single_line_memory result;
            IHexErrors error;

            // Records without a payload have null Data, so they print an empty data field.
            while ((error = reader.read_line(out result)) == IHexErrors.IHEX_OK)
                Console.WriteLine(result.record_type + " " + result.Address.ToString("X8") + " " + result.length + " " + (result.Data == null ? "" : Convert.ToHexString(result.Data)));

            Console.WriteLine(error);
        }
    }
}
