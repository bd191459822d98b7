/*
 * Checks the small helpers callers rely on: enum parsing by name, MD5 as hex text, Beijing time
 * and gzip compression.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;
using ZenveTor.MsgModels;
using ZenveTor.Utils;

namespace ZenveTor.Tests
{
    public class HelperTests
    {
        [Fact]
        public void HelpersCallersUse()
        {
            Assert.Equal(PurchaseEventParamModel.PurchaseCategory.one_week, "one_week".ToEnum<PurchaseEventParamModel.PurchaseCategory>());
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", BelviLixParamFactory.GetMD5WithString("abc"));
            // Beijing time must be UTC plus eight hours, allowing six minutes either way.
            Assert.InRange(EnvironmentHelper.GetBeijingTimeNow - DateTime.UtcNow, TimeSpan.FromHours(7.9), TimeSpan.FromHours(8.1));

            // Empty input gives null, not an empty gzip stream; other text must survive
            // compression and StreamReader's default UTF-8 decoding, Chinese characters included.
            Assert.Null(PostClient.GZipCompressString(""));
            using (var gzip = new GZipStream(new MemoryStream(PostClient.GZipCompressString("报告 report")), CompressionMode.Decompress))
            using (var reader = new StreamReader(gzip))
                Assert.Equal("报告 report", reader.ReadToEnd());
        }
    }
}
