using System;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using Xunit;

namespace ZalreTix.Tests
{
    public class P026ImagesAndMessagesTests
    {
        [Fact]
        public void Resources_MessagesFallBackToKeys_ImagesStandUnderTheNamesAsked()
        {
            // A message with no text of its own comes back as its key.
            Assert.Equal("Message.dir_name_invalid", LocalizedString.Get("Message.dir_name_invalid"));
            // Folder image is 16 pixels wide.
            Assert.Equal(16, ImageHelper.GetBitmap("image.Folder.Normal").Width);
            Assert.NotNull(ImageHelper.GetIcon("updater"));
            // every member of ZalteVanImageIndex has its image, so the indexes do not shift
            Assert.Equal(Enum.GetNames(typeof(ZalteVanImageIndex)).Length, ImageHelper.GetCommonImageList().Images.Count);
        }
    }
}
