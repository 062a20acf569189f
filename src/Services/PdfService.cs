/*
 * Exports a product list to an A4 PDF. ExportInventoryToPdf asks the user for a target file,
 * GeneratePdf lays the document out with QuestPDF, and then the user is notified and a log entry
 * is written. Every label is chosen through Translator at generation time, so the PDF follows the
 * current UI language. The page has a logo or text header, a summary box with total stock value
 * and quantity, a striped product table with a styled header row, and a page-number footer.
 */
using JallaRel.Models;
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using System.Windows;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace JallaRel.Services
{
    public static class PdfService
    {
        /// <summary>
        /// Runs before PdfService is first used, so the QuestPDF license is set before any document
        /// is generated.
        /// </summary>
        static PdfService()
        {
            QuestPDF.Settings.License = LicenseType.Community;
        }

        public static void ExportInventoryToPdf(List<Product> products)
        {
            // The suggested name uses the pattern yyyyMMdd_HHmm, so two exports within the same
            // minute propose the same file name.
            var sfd = new SaveFileDialog
            {
                Filter = "PDF Files (*.pdf)|*.pdf",
                FileName = $"Inventar_{DateTime.Now:yyyyMMdd_HHmm}.pdf"
            };

            // ShowDialog returns bool?. Only an explicit true goes on, and cancelling writes
            // nothing.
            if (sfd.ShowDialog() == true)
            {
                // If generation throws, the exception reaches the caller before the message and
                // the log entry, so neither happens.
                GeneratePdf(sfd.FileName, products);
                Translator.Msg("Raportul PDF a fost generat cu succes!", "PDF report generated successfully!", "Rapport PDF généré avec succès!", "Sistem", "System", "Système", MessageBoxButton.OK, MessageBoxImage.Information);
                string logDetails = Translator.Get($"{products.Count} produse", $"{products.Count} products", $"{products.Count} produits");
                // The action is logged in all three languages, but the detail string only in the
                // current one.
                LogService.Log("Raport PDF Generat", "PDF Report Generated", "Rapport PDF Généré", logDetails);
            }
        }

        private static void GeneratePdf(string filePath, List<Product> products)
        {
            // Labels are resolved once here, so the layout lambdas below only use the captured
            // strings.
            string sSystemName = Translator.Get("Sistem Management Depozit", "Warehouse Management System", "Système de gestion d'entrepôt");
            string sDate = Translator.Get("Data:", "Date:", "Date:");
            string sTotalProducts = Translator.Get("Produse Totale:", "Total Products:", "Produits totaux:");
            string sCode = Translator.Get("Cod", "Code", "Code");
            string sName = Translator.Get("Nume Produs", "Product Name", "Nom du produit");
            string sShelf = Translator.Get("Raft", "Shelf", "Rayon");
            string sQty = Translator.Get("Cant.", "Qty.", "Qté.");
            string sPrice = Translator.Get("Pret", "Price", "Prix");
            // The same suffix with a leading space is used for every language.
            string sCurrency = Translator.Get(" €", " €", " €");
            string sTotalValueLabel = Translator.Get("Valoare Totală Inventar:", "Total Inventory Value:", "Valeur totale de l'inventaire :");
            string sPage = Translator.Get("Pagina", "Page", "Page");
            string sSummary = Translator.Get("Rezumat Inventar", "Inventory Summary", "Résumé de l'inventaire");

            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string logoPath = System.IO.Path.Combine(baseDir, "resource", "jallaRel.png");
            if (!System.IO.File.Exists(logoPath))
            {
                // Trailing separators are trimmed so each GetDirectoryName call climbs one folder.
                // For a base of C:\app\bin\Debug\ the loop checks Debug, bin, app and then C:\.
                string? currentSearchDir = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                // Otherwise checks the base directory (without its trailing separator) and up to
                // three levels above it, and stops early at the root; if nothing is found, logoPath
                // points at a missing file and the header falls back to text.
                for (int i = 0; i < 4; i++)
                {
                    string candidate = System.IO.Path.Combine(currentSearchDir, "resource", "jallaRel.png");
                    if (System.IO.File.Exists(candidate))
                    {
                        logoPath = candidate;
                        break;
                    }
                    // Returns null once past the root, which ends the search.
                    currentSearchDir = System.IO.Path.GetDirectoryName(currentSearchDir);
                    if (currentSearchDir == null) break;
                }
            }

            // Document.Create describes the layout, and the GeneratePdf call at the end renders it
            // to filePath.
            Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    page.Margin(1, Unit.Centimetre);
                    page.PageColor(Colors.White);
                    page.DefaultTextStyle(x => x.FontSize(10).FontFamily("Verdana"));

                    // Two equal-width halves: the logo or fallback text with a subtitle on the
                    // left, and the date and product count aligned right.
                    page.Header().Row(row =>
                    {
                        row.RelativeItem().Column(col =>
                        {
                            // Checked again because the search may have found nothing. In that
                            // case the bold JallaRel text is drawn instead.
                            if (System.IO.File.Exists(logoPath))
                            {
                                col.Item().Width(120).Image(logoPath);
                            }
                            else
                            {
                                col.Item().Text("JallaRel").FontSize(24).SemiBold().FontColor(Colors.Blue.Medium);
                            }
                            col.Item().PaddingTop(5).Text(sSystemName).FontSize(10).Italic().FontColor(Colors.Grey.Medium);
                        });

                        row.RelativeItem().AlignRight().Column(col =>
                        {
                            col.Item().Text($"{sDate} {DateTime.Now:dd.MM.yyyy HH:mm}").FontSize(9);
                            // This counts list entries. The summary below reuses the same label
                            // for the sum of quantities.
                            col.Item().Text($"{sTotalProducts} {products.Count}").FontSize(9);
                        });
                    });

                    page.Content().PaddingVertical(10).Column(x =>
                    {
                        x.Item().PaddingBottom(15).Border(1).BorderColor(Colors.Grey.Lighten3).Background(Colors.Grey.Lighten5).Padding(10).Column(sumCol =>
                        {
                            sumCol.Spacing(5);
                            sumCol.Item().Text(sSummary).FontSize(12).SemiBold().FontColor(Colors.Blue.Medium);

                            // Example: prices 2.50 with quantity 4 and 10.00 with quantity 1 give
                            // a value of 20.00 and a quantity of 5.
                            decimal totalValue = 0;
                            int totalQty = 0;
                            foreach (var p in products)
                            {
                                // Quantity is cast so the product stays in decimal arithmetic.
                                totalValue += p.Price * (decimal)p.Quantity;
                                totalQty += p.Quantity;
                            }

                            sumCol.Item().Row(sumRow =>
                            {
                                sumRow.RelativeItem().Text(t =>
                                {
                                    t.Span(sTotalValueLabel + " ").FontSize(10);
                                    // N2 formats with two decimals and uses the current thread
                                    // culture's separators, then appends the currency suffix.
                                    t.Span($"{totalValue:N2}{sCurrency}").FontSize(11).SemiBold().FontColor(Colors.Green.Medium);
                                });

                                sumRow.RelativeItem().AlignRight().Text(t =>
                                {
                                    t.Span(sTotalProducts + " ").FontSize(10);
                                    t.Span($"{totalQty}").FontSize(11).SemiBold();
                                });
                            });
                        });

                        x.Spacing(10);

                        x.Item().Table(table =>
                        {
                            // Widths in points: code 80, name takes the remaining width, shelf
                            // 100, quantity 60 and price 80.
                            table.ColumnsDefinition(columns =>
                            {
                                columns.ConstantColumn(80);
                                columns.RelativeColumn();
                                columns.ConstantColumn(100);
                                columns.ConstantColumn(60);
                                columns.ConstantColumn(80);
                            });

                            table.Header(header =>
                            {
                                header.Cell().Element(CellStyle).Text(sCode);
                                header.Cell().Element(CellStyle).Text(sName);
                                header.Cell().Element(CellStyle).Text(sShelf);
                                header.Cell().Element(CellStyle).Text(sQty);
                                header.Cell().Element(CellStyle).Text(sPrice);

                                // A static local function, so it captures nothing. Each header
                                // cell's container passes through it for the blue styling.
                                static IContainer CellStyle(IContainer container)
                                {
                                    return container
                                        .DefaultTextStyle(x => x.SemiBold().FontColor(Colors.White))
                                        .Background(Colors.Blue.Medium)
                                        .PaddingVertical(5)
                                        .PaddingHorizontal(5)
                                        .BorderBottom(1)
                                        .BorderColor(Colors.Blue.Darken2);
                                }
                            });

                            // An index loop so even rows (0, 2, …) are white and odd rows light
                            // grey.
                            for (int i = 0; i < products.Count; i++)
                            {
                                var p = products[i];
                                bool isEven = i % 2 == 0;
                                var bgColor = isEven ? Colors.White : Colors.Grey.Lighten4;

                                // Five cells per product, added left to right. Their order must
                                // match the column definitions, or the values land in the wrong
                                // columns.
                                table.Cell().Element(container => RowStyle(container, bgColor)).Text(p.Code);
                                table.Cell().Element(container => RowStyle(container, bgColor)).Text(p.Name);
                                // A product without a Shelf shows a dash.
                                table.Cell().Element(container => RowStyle(container, bgColor)).Text(p.Shelf?.Name ?? "-");
                                table.Cell().Element(container => RowStyle(container, bgColor)).Text(p.Quantity.ToString());
                                table.Cell().Element(container => RowStyle(container, bgColor)).Text($"{p.Price:N2}{sCurrency}");
                            }

                            static IContainer RowStyle(IContainer container, QuestPDF.Infrastructure.Color bgColor)
                            {
                                return container
                                    .Background(bgColor)
                                    .PaddingVertical(5)
                                    .PaddingHorizontal(5)
                                    .BorderBottom(1)
                                    .BorderColor(Colors.Grey.Lighten2);
                            }
                        });
                    });

                    // Renders, for example, Page 2 / 5. QuestPDF fills in both numbers when it
                    // renders.
                    page.Footer().AlignCenter().Text(x =>
                    {
                        x.Span($"{sPage} ");
                        x.CurrentPageNumber();
                        x.Span(" / ");
                        x.TotalPages();
                    });
                });
            }).GeneratePdf(filePath);
        }
    }
}
