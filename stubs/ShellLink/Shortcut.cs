// Stand-in of the ShellLink library (not that library): Shortcut writes a real shell link (.lnk)
// file in the MS-SHLLINK format, with a header and a LinkInfo that holds the target's local path.
using System;
using System.IO;
using System.Text;

namespace ShellLink
{
    public class Shortcut
    {
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");
        private const int HasLinkInfo = 0x02;
        private const int VolumeIdAndLocalBasePath = 0x01;
        private const int DriveFixed = 3;
        private const int ShowNormal = 1;

        private readonly string targetPath;

        private Shortcut(string targetPath)
        {
            this.targetPath = targetPath;
        }

        public static Shortcut CreateShortcut(string targetPath) => new Shortcut(targetPath);

        public void WriteToFile(string path)
        {
            using var writer = new BinaryWriter(File.Create(path));

            // ShellLinkHeader: 76 bytes.
            writer.Write(0x4C);
            writer.Write(LinkClsid.ToByteArray());
            writer.Write(HasLinkInfo);
            writer.Write(0);                         // FileAttributes
            writer.Write(new byte[24]);              // creation, access and write times
            writer.Write(0);                         // FileSize
            writer.Write(0);                         // IconIndex
            writer.Write(ShowNormal);
            writer.Write(new byte[12]);              // HotKey, Reserved1, Reserved2, Reserved3

            // LinkInfo: header, VolumeID, LocalBasePath and an empty CommonPathSuffix.
            byte[] volumeId = new byte[17];
            BitConverter.GetBytes(volumeId.Length).CopyTo(volumeId, 0);
            BitConverter.GetBytes(DriveFixed).CopyTo(volumeId, 4);
            BitConverter.GetBytes(0x10).CopyTo(volumeId, 12);   // VolumeLabelOffset: an empty label
            byte[] basePath = Encoding.Latin1.GetBytes(targetPath + "\0");
            const int headerSize = 0x1C;
            int basePathOffset = headerSize + volumeId.Length;
            int suffixOffset = basePathOffset + basePath.Length;
            writer.Write(suffixOffset + 1);          // LinkInfoSize
            writer.Write(headerSize);
            writer.Write(VolumeIdAndLocalBasePath);
            writer.Write(headerSize);                // VolumeIDOffset
            writer.Write(basePathOffset);
            writer.Write(0);                         // CommonNetworkRelativeLinkOffset
            writer.Write(suffixOffset);
            writer.Write(volumeId);
            writer.Write(basePath);
            writer.Write((byte)0);

            writer.Write(0);                         // TerminalBlock
        }
    }
}
