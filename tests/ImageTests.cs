/*
 * Checks how image paths become sprites and registered entries. The cache matches on both file
 * path and file bytes, and base64 payloads in either prefix form share one entry. Unreadable or
 * missing files give null and register nothing. A card texture is resolved against, and recorded
 * with, the folder of the plug-in that called.
 */
using System;
using System.IO;
using System.Linq;
using JSONLoader3.Subperipheral.ImageHandling;
using JSONLoader3.Subperipheral.JSONLoaderAPI.JSONLoaderV2Support;
using Xunit;

namespace Tests
{
    public class ImageTests
    {
        [Fact]
        public void ImagesAreCachedByPathAndBytes()
        {
            // A fresh temporary folder acts as the plug-in folder, and the finally block deletes
            // it.
            var plugin = Path.Combine(Path.GetTempPath(), "ImageTests_" + Guid.NewGuid().ToString("N"));
            var file = Path.Combine(plugin, "Images", "Portrait.png");
            // The registry is shared across tests, so counts are measured against the value taken
            // before parsing.
            var images = Corkboard.allRegisteredImagesPublic;

            Directory.CreateDirectory(Path.GetDirectoryName(file));

            try
            {
                File.WriteAllBytes(file, Json.Png(1));
                var before = images.Count;
                var original = ScanImages.ParseImage(plugin, "Images/Portrait.png");

                // The same path with the same bytes returns the same sprite, and the entry records
                // the full path built from folder and relative path.
                Assert.Same(original, ScanImages.ParseImage(plugin, "Images/Portrait.png"));
                Assert.Equal(file, images.Last().FilePath);

                // New bytes (width 2) give a new sprite. Writing the width-1 bytes back returns
                // the original, so older entries stay cached.
                File.WriteAllBytes(file, Json.Png(2));
                var changed = ScanImages.ParseImage(plugin, "Images/Portrait.png");

                Assert.NotSame(original, changed);
                Assert.Equal(2, changed.texture.width);

                File.WriteAllBytes(file, Json.Png(1));
                Assert.Same(original, ScanImages.ParseImage(plugin, "Images/Portrait.png"));

                // Identical bytes at another path still give a different sprite.
                File.Copy(file, Path.Combine(plugin, "Copy.png"));
                Assert.NotSame(original, ScanImages.ParseImage(plugin, "Copy.png"));

                var data = Convert.ToBase64String(Json.Png(3));
                Assert.Same(ScanImages.ParseImage(plugin, "base64:" + data), ScanImages.ParseImage(plugin, "data:image/png;base64," + data));
                // Four new entries: width 1, width 2, the copy and the base64 image.
                Assert.Equal(before + 4, images.Count);

                File.WriteAllText(file, "not an image");
                // Bytes without the PNG header, or a missing file, give null and leave the count
                // at four.
                Assert.Null(ScanImages.ParseImage(plugin, "Images/Portrait.png"));
                Assert.Null(ScanImages.ParseImage(plugin, "Images/Missing.png"));
                Assert.Equal(before + 4, images.Count);
            }
            finally
            {
                Directory.Delete(plugin, true);
            }
        }

        [Fact]
        public void CardTextureRegistersWithTheCallingPlugin()
        {
            // The test assembly's own folder serves as the plug-in folder, since the card's
            // texture path is resolved against it.
            var plugin = Path.GetDirectoryName(typeof(ImageTests).Assembly.Location);
            var file = Path.Combine(plugin, "CardTexture.png");

            File.WriteAllBytes(file, Json.Png(4));

            try
            {
                var card = CardAPI.ParseCard(Json.Card("Textured", more: @", ""texture"": ""CardTexture.png"""));
                // Single requires exactly one entry for this file whose sprite is the card's
                // portrait. The entry must also record the folder and count as loaded.
                var image = Corkboard.allRegisteredImagesPublic.Single(x => x.FilePath == file && x.GetSprite() == card.portraitTex);

                Assert.Equal(plugin, image.PluginOrigin);
                Assert.True(image.IsLoaded);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
