/*
 * Checks label jobs by reading what each print call appends to the spool file under App_Data.
 * Spooled notes the file length before the call and returns only the lines added after it. Expand
 * fills the month and hour placeholders in the expected lines. Each record starts with the
 * bracketed label format name, followed by one tab-separated line per label. The case print is
 * also checked for marking its rows printed.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Xunit;

namespace PDAService.Tests
{
    // Label printing through the stand-ins: bartend.exe appends each record to App_Data/Bartend/spool.txt.
    [Collection("Database")]
    public class PrintTests
    {
        // The lines a print call adds to the spool: the label's name, then one line per label.
        private static string[] Spooled(Func<bool> print)
        {
            string spool = Path.Combine(AppContext.BaseDirectory, "App_Data", "Bartend", "spool.txt");
            // The length is counted in bytes and used as a byte offset below, which keeps lines
            // left by earlier prints out of the result.
            int start = File.Exists(spool) ? (int)new FileInfo(spool).Length : 0;
            Assert.True(print());
            byte[] all = File.ReadAllBytes(spool);
            // Only the bytes after start are decoded, and the final newline is trimmed so Split
            // leaves no empty last entry.
            return Encoding.UTF8.GetString(all, start, all.Length - start).TrimEnd('\n').Split('\n');
        }

        private static string[] Expand(string[] lines)
        {
            // The month becomes a letter from A (1 + 64 = 65) to L, followed by the two-digit
            // year; month 3 gives C and then the year.
            string ym = ((char)(DateTime.Now.Month + 64)).ToString() + DateTime.Now.ToString("yy");
            // {h} becomes the current time as yyMMddHH.
            string hour = DateTime.Now.ToString("yyMMddHH");
            return Array.ConvertAll(lines, l => l.Replace("{ym}", ym).Replace("{h}", hour));
        }

        [Fact]
        public void PrintByCaseMarksRowsPrinted()
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            // Empty fields show as nothing between two tabs. The last field is CSC joined to the
            // user id.
            string[] lines = Spooled(() => service.PrintLabelByCase("PRT-C1", "prt_u", 2));
            Assert.Equal(Expand(new[] { "[BigLabel.btw]",
                "PRT-B1\tPRT-M1\tBolt\t2\t{ym}\t紧急\t贴遵从声明\tPRT-C1\tPRT-S1\t{h}\tr1\t\tCSCprt_u",
                "PRT-B2\tPRT-M2\tNut\t5\t{ym}\t\t贴K1\tPRT-C1\tPRT-S1\t{h}\t\t\tCSCprt_u" }), lines);
            DataTable rows = new com.garravik.PDAService().GetGoodsReceiveDataByCase("PRT-C1");
            Assert.Equal(2, rows.Rows.Count);
            foreach (DataRow row in rows.Rows)
            {
                Assert.Equal("是", row["IsPrintBig"]);
                Assert.Equal("prt_u", row["PrintBigBy"]);
                Assert.Equal("Print User", row["PrintBigByName"]);
            }
            // Once printed with type 2, the case reads as printed for that same type.
            Assert.True(service.IsPrintedByCase("PRT-C1", 2));
        }

        // A BarTender that does not start: its own failure reaches the caller, which marks nothing printed.
        [Fact]
        public void MissingBarTenderFailsThePrint()
        {
            // Print does not return false here: the Win32Exception from the process start reaches
            // the caller.
            Assert.Throws<System.ComponentModel.Win32Exception>(() => com.garravik.BarTenderPrint.Print(Path.Combine(AppContext.BaseDirectory, "none.exe"), "x.btw"));
        }

        [Fact]
        public void PrintSmallLabelByMaterialPrintsEachPage()
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            service.PrintInitLabel();
            // PrintSmallLabelByMaterial returns nothing, so the lambda supplies true for Spooled.
            // Three copies give the material three times.
            string[] lines = Spooled(() => { service.PrintSmallLabelByMaterial("PRT-M9", 3); return true; });
            Assert.Equal(new[] { "[SmallLabel.btw]", "PRT-M9", "PRT-M9", "PRT-M9" }, lines);
        }

        [Theory]
        [InlineData("case", "PRT-C2", 2, "[BigLabel.btw]", "SDTC\t\t\t\t{ym}\t\t\tPRT-C2\tPRT-S2\t{h}\tsdtc\tSDTC\tCSCprt_u")]
        [InlineData("sure", "PRT-S3", 2, "[BigLabel.btw]", "NS\tPRT-M4\tGear\t4\t{ym}\t\t\tPRT-C3\tPRT-S3\t{h}\tns\tDTC\tCSCprt_u")]
        [InlineData("po", "PRT-PO1", 1, "[SimpleLabel.btw]",
            "PRT-M5\tPRT-B5\t3\tPRT-S5\t急\t贴遵说\tPRT-C5\tSure User\t2024-01-02 03:04:05",
            "PRT-M6\tPRT-B6\t1\tPRT-S6\t\t贴K2\tPRT-C5\tSure User\t2024-01-02 03:04:05")]
        [InlineData("ib", "PRT-IB1", 0, "[SmallLabel.btw]", "PRT-M7", "PRT-M7", "PRT-M8", "PRT-M8")]
        public void LabelLayouts(string by, string key, int type, params string[] expected)
        {
            com.garravik.PDAService service = new com.garravik.PDAService();
            // Each key kind picks its print method. The PO layout carries a time taken from the
            // data instead of {h}, and the IBGUID print lists each material twice.
            Func<bool> print = by switch
            {
                "case" => () => service.PrintLabelByCase(key, "prt_u", type),
                "sure" => () => service.PrintLabelBySureNo(key, "prt_u", type),
                "po" => () => service.PrintLabelByPO(key, "prt_u", type),
                _ => () => service.PrintLabelByIBGUID(key, "prt_u", type),
            };
            Assert.Equal(Expand(expected), Spooled(print));
        }
    }
}
