/*
 * Runs the converter from the command line: given exactly two paths, it reads the first, converts
 * the rows, writes the result to the second, then prints every log line; otherwise it prints usage
 * and returns 1.
 */
using System;

namespace InrationConverter
{
    public static class Program
    {
        public static int Main(String[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: InrationConverter <INRA 3 input file> <INRA 4 output file>");
                return 1;
            }

            CsvReader reader = new CsvReader();
            reader.Wczytaj(args[0]);
            Inra3To4Converter converter = new Inra3To4Converter();
            converter.ConvertData(reader);
            // The output file is written before any log line reaches the console.
            new Inra4CsvWriter().Write(converter.Output, args[1]);
            foreach (String line in converter.Log)
            {
                Console.WriteLine(line);
            }
            return 0;
        }
    }
}
