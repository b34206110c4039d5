/*
 * Runs Main end to end on a small sample written to a temp file, then reads the output file and
 * captured console text back to check columns, copied and derived values and the exact log. Run
 * fills the shared header, rows and log fields, so each test calls it before using Field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace InrationConverter
{
    public class ProgramTests
    {
        /// <summary>
        /// The four rows cover a full row, a row missing P, Pabs, CAR and codeInra88, an unknown
        /// code prefix ZZ, and a row with P but no Pabs; Foo is an extra column.
        /// </summary>
        private const String Input =
            "libelle;codeAlim;codeInra88;txMS;P;Pabs;Ca;dMO;Prix;CAR;Foo\n" +
            "Orge;CC01;A1;87.5;4.0;1.8;6.0;80;120;0.55;x\n" +
            "Ble;CC02;;86;;;6.0;81;130;;y\n" +
            "Inconnu;ZZ01;A3;88;;;5;82;140;;z\n" +
            "Mais;CC03;A4;86;2.0;;5;83;150;0.4;w\n";

        private String[] header;
        private List<String[]> rows = new List<String[]>();
        private String[] log;

        private void Run()
        {
            String input = Path.GetTempFileName();
            String output = Path.GetTempFileName();
            File.WriteAllText(input, Input);
            StringWriter console = new StringWriter();
            // Redirecting the console captures the converter's log lines that Main prints.
            Console.SetOut(console);
            Assert.Equal(0, Program.Main(new String[] { input, output }));
            String[] lines = File.ReadAllLines(output);
            // The header line is split on commas and data lines on semicolons.
            header = lines[0].Split(',');
            for (int i = 1; i < lines.Length; i++)
            {
                rows.Add(lines[i].Split(';'));
            }
            // Splitting on the platform newline leaves a trailing empty entry after the last log
            // line.
            log = console.ToString().Split(Environment.NewLine);
        }

        private String Field(int row, String name)
        {
            // An unknown column name gives index -1 here and throws IndexOutOfRangeException.
            return rows[row][Array.IndexOf(header, name)];
        }

        [Fact]
        public void ConversionCopiesRenamesAndDropsColumns()
        {
            Run();
            Assert.Equal(84, header.Length);
            Assert.Equal("libelle", header[0]);
            Assert.Equal("TACLEUNIK", header[83]);
            Assert.Equal(4, rows.Count);
            Assert.All(rows, r => Assert.Equal(84, r.Length));
            Assert.Equal("Orge", Field(0, "libelle"));
            Assert.Equal("87.5", Field(0, "txMS"));
            Assert.Equal("A1", Field(0, "codeFV"));
            Assert.Equal("80", Field(0, "DMO"));
            Assert.Equal("120", Field(0, "PRIX"));
            Assert.Equal("0.55", Field(0, "Cacar"));
            Assert.DoesNotContain("Foo", header);
            Assert.DoesNotContain("x", rows[0]);
        }

        [Fact]
        public void DerivedValuesComeFromTheRowOrTheTable()
        {
            Run();
            // 0.45 matches Pabs / P = 1.8 / 4.0, and 3.3 matches Ca × CAR = 6.0 × 0.55.
            Assert.Equal("0.45", Field(0, "Pcar"));
            Assert.Equal("3.3", Field(0, "Caabs"));
            Assert.Equal("0", Field(1, "P"));
            Assert.Equal("0.75", Field(1, "Pcar"));
            Assert.Equal("0.55", Field(1, "Cacar"));
            // Caabs again matches 6.0 × 0.55, using the Cacar value taken from the index.
            Assert.Equal("3.3", Field(1, "Caabs"));
            Assert.Equal("      ", Field(1, "codeFV"));
        }

        [Fact]
        public void LogTellsEachLineAndKeepsFailedRows()
        {
            Run();
            // The runtime's own exception messages are captured so the log checks don't depend on
            // their wording or culture.
            String unknownIndex = Assert.Throws<IndexOutOfRangeException>(() => (new double[1])[-1]).Message;
            String emptyNumber = Assert.Throws<FormatException>(() => Convert.ToDouble("")).Message;
            Assert.Equal(new String[]
            {
                "Line no: 1",
                "  Moved: 6 fields, codeInra88 changed to codeFV, dMO changed to DMO, Prix changed to PRIX, CAR changed to Cacar, Foo not found ",
                "  Pcar: P not null, Pcar evaluated",
                "  Caabs: Cacar not null, Caabs evaluated",
            }, log[0..4]);
            // Entries 4–5, 10 and 14 are the line-number and Moved lines of other rows and are not
            // checked.
            Assert.Equal("  Pcar: P null 0 set, Pcar from index [CC]", log[6]);
            Assert.Equal("  Caabs: Cacar null, Cacar from index [CC]", log[7]);
            Assert.Equal("  codeFV set to null", log[8]);
            Assert.Equal("Line no: 3", log[9]);
            // Code ZZ01 has no table entry, so its lookups fail with the index-out-of-range
            // message.
            Assert.Equal("  Pcar: P null 0 set, " + unknownIndex, log[11]);
            Assert.Equal("  Caabs: " + unknownIndex, log[12]);
            Assert.Equal("Line no: 4", log[13]);
            // P is present but Pabs is empty, so converting the empty string fails.
            Assert.Equal("  Pcar: P not null, " + emptyNumber, log[15]);
            Assert.Equal("Inconnu", Field(2, "libelle"));
            // Rows whose derivation failed are still written, with Pcar left empty.
            Assert.Equal("", Field(2, "Pcar"));
            Assert.Equal("Mais", Field(3, "libelle"));
            Assert.Equal("", Field(3, "Pcar"));
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            Assert.Equal(1, Program.Main(new String[0]));
            Assert.StartsWith("Usage:", console.ToString());
        }
    }
}
