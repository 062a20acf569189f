/*
 * Builds 40 products on two shelves, calls the private static GeneratePdf by reflection, then
 * reads the PDF back through the pdftotext tool and checks the header, every row, the total and
 * the page footers.
 */
using System.Diagnostics;
using System.Reflection;
using JallaRel.Models;
using JallaRel.Services;
using Xunit;

namespace JallaRel.Tests
{
    public class PdfReportTests
    {
        [Fact]
        public void Report_ListsEveryProductWithTotalsAndPageNumbers()
        {
            // English is set first so that the labels asserted below match.
            LanguageManager.Instance.ChangeLanguage("en");
            var shelves = new[] { new Shelf { Name = "Raft A" }, new Shelf { Name = "Raft B" } };
            // Quantities 1 to 40 sum to 820, so the total at 1.5 each is 1230; odd codes land on
            // Raft B and even codes on Raft A.
            var products = Enumerable.Range(1, 40).Select(i => new Product
            {
                Code = $"PRD-{i:D3}",
                Name = $"Produs {i}",
                Quantity = i,
                Price = 1.5m,
                Shelf = shelves[i % 2]
            }).ToList();
            var path = Path.Combine(Path.GetTempPath(), "jallarel-report.pdf");

            typeof(PdfService).GetMethod("GeneratePdf", BindingFlags.NonPublic | BindingFlags.Static)!
                .Invoke(null, new object[] { path, products });

            var lines = PdfText(path);
            Assert.Contains(lines, l => l.Contains("Warehouse Management System"));
            foreach (var p in products)
                Assert.Contains(lines, l => l.Contains(p.Code) && l.Contains(p.Name + " ") && l.Contains(p.Shelf!.Name));
            Assert.Contains(lines, l => l.Contains("Total Inventory Value:") && l.Contains($"{1.5m * 820:N2} €"));
            Assert.Contains(lines, l => l.Trim() == "Page 1 / 2");
            Assert.Contains(lines, l => l.Trim() == "Page 2 / 2");
        }

        private static string[] PdfText(string path)
        {
            // The -layout option keeps each table row on one line, and "-" sends the text to
            // standard output, which is read to the end before waiting for exit.
            using var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", $"-layout \"{path}\" -") { RedirectStandardOutput = true })!;
            var text = pdftotext.StandardOutput.ReadToEnd();
            pdftotext.WaitForExit();
            return text.Split('\n');
        }
    }
}
