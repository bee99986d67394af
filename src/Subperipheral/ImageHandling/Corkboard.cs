using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace JSONLoader3.Subperipheral.ImageHandling
{
    /// <summary>
    /// An image the loader has read: the file it came from (null for inline data), the plug-in
    /// folder that asked for it, the hash of its bytes and the sprite made from them.
    /// </summary>
    public class CorkboardImage
    {
        public readonly string FilePath;
        public readonly string PluginOrigin;
        public readonly string Hash;
        private readonly Sprite sprite;

        public CorkboardImage(string filePath, string pluginOrigin, string hash, Sprite sprite)
        {
            FilePath = filePath;
            PluginOrigin = pluginOrigin;
            Hash = hash;
            this.sprite = sprite;
        }

        public bool IsLoaded
        {
            get
            {
                return sprite != null;
            }
        }

        public Sprite GetSprite()
        {
            return sprite;
        }
    }

    /// <summary>
    /// Every image read, one entry for each file path and content; inline data has no path.
    /// </summary>
    public static class Corkboard
    {
        public static readonly List<CorkboardImage> allRegisteredImagesPublic = new List<CorkboardImage>();
    }

    public static class ScanImages
    {
        private const string Base64Prefix = "base64:";
        private const string DataMarker = ";base64,";

        /// <summary>
        /// The sprite of an image given as a path relative to the plug-in folder, with forward
        /// slashes, or inline behind base64: or data:...;base64,. Bytes already read at that path,
        /// or inline, give back their first sprite; new bytes are registered. Null, logged, when
        /// the image cannot be read.
        /// </summary>
        public static Sprite ParseImage(string pluginFolder, string value)
        {
            try
            {
                string filePath = null;
                byte[] bytes;

                if (value.StartsWith(Base64Prefix))
                    bytes = Convert.FromBase64String(value.Substring(Base64Prefix.Length));
                else if (value.StartsWith("data:") && value.Contains(DataMarker))
                    bytes = Convert.FromBase64String(value.Substring(value.IndexOf(DataMarker) + DataMarker.Length));
                else
                {
                    filePath = Path.Combine(pluginFolder, value.Replace('/', Path.DirectorySeparatorChar));
                    bytes = File.ReadAllBytes(filePath);
                }

                string hash;

                using (var sha = SHA256.Create())
                    hash = Convert.ToBase64String(sha.ComputeHash(bytes));

                var image = Corkboard.allRegisteredImagesPublic.FirstOrDefault(x => x.FilePath == filePath && x.Hash == hash);

                if (image == null)
                {
                    var texture = new Texture2D(2, 2);

                    if (!texture.LoadImage(bytes))
                    {
                        JSONLoader3.FormatLogger("Error", "ScanImages", $"Cannot read image {value}: it is not a PNG.");
                        return null;
                    }

                    image = new CorkboardImage(filePath, pluginFolder, hash,
                        Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)));
                    Corkboard.allRegisteredImagesPublic.Add(image);
                }

                return image.GetSprite();
            }
            catch (Exception x) when (x is IOException || x is FormatException || x is UnauthorizedAccessException)
            {
                JSONLoader3.FormatLogger("Error", "ScanImages", $"Cannot read image {value}: {x.Message}");
                return null;
            }
        }
    }
}
