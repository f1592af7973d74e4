/*
 * Renders a CODE128 barcode of a sample waybill number through ExcelHeper, once with a label and
 * once without. Each time, it checks the PNG's pixel size and that ZXing reads it back as the same
 * text.
 */
using System.Drawing;
using System.IO;
using MIROVIA.Services.LY.DAL;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The labels' barcode (ExcelHeper.GetBarcode) through the BarcodeLib replacement in stubs/.
    /// </summary>
    public class StubsTests
    {
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GetBarcode_gives_a_png_that_reads_back_as_the_waybill_number(bool withLabel)
        {
            byte[] png = withLabel
                ? ExcelHeper.GetBarcode(65, 260, BarcodeLib.TYPE.CODE128, "WB2024001")
                : ExcelHeper.GetPureBarcode(65, 260, BarcodeLib.TYPE.CODE128, "WB2024001");

            using (var bmp = new Bitmap(new MemoryStream(png)))
            {
                // The first two arguments, 65 and 260, come back as height and width, because Size
                // takes the width first.
                Assert.Equal(new Size(260, 65), bmp.Size);
                Assert.Equal("WB2024001", new ZXing.BarcodeReader().Decode(bmp)?.Text);
            }
        }
    }
}
