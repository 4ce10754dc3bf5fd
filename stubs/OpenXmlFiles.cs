// Part of the Office interop stand-ins (see Excel.cs, PowerPoint.cs): what both do with files.
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace Stubs
{
    internal static class OpenXmlFiles
    {
        // An editable copy of the file in memory, so the file on disk is never changed.
        public static MemoryStream Load(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            MemoryStream stream = new MemoryStream();
            stream.Write(bytes, 0, bytes.Length);
            return stream;
        }

        // Stores the picture as an image part of the given part; returns the relationship id.
        public static string AddPicture(OpenXmlPart part, string picture)
        {
            string type = Path.GetExtension(picture).TrimStart('.').ToLowerInvariant();
            ImagePart image = part.AddNewPart<ImagePart>("image/" + (type == "jpg" ? "jpeg" : type), null);
            using (FileStream stream = File.OpenRead(picture))
            {
                image.FeedData(stream);
            }
            return part.GetIdOfPart(image);
        }
    }
}
