// Stand-in for the controller data layer: the controller file system; (HOME$) and (INTERNAL$)
// are the folders VirtualController names.
using System;
using System.IO;

namespace DRAVEVIO.Robotics.Dcl
{
    public class FileSystem : IDisposable
    {
        /// <summary>A local path for a controller path such as "(HOME$)/file".</summary>
        internal static string Map(string path)
        {
            return path.Replace("(HOME$)", VirtualController.HomeDirectory).Replace("(INTERNAL$)", VirtualController.InternalDirectory);
        }

        public bool FileExists(string path)
        {
            return File.Exists(Map(path));
        }

        public bool FileInfoExist(string directory, string file)
        {
            return File.Exists(Path.Combine(Map(directory), file));
        }

        /// <summary>Copies a controller file to a local path.</summary>
        public void GetFileUsingPath(string controllerPath, string localPath)
        {
            string src = Map(controllerPath);
            if (!File.Exists(src))
            {
                throw new GeneralException("No file " + controllerPath, unchecked((int)0xC0048401));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(localPath)));
            File.Copy(src, localPath, true);
        }

        public string GetEnvironmentVariable(string name)
        {
            return name == "HOME" ? VirtualController.HomeDirectory : name == "INTERNAL" ? VirtualController.InternalDirectory : Environment.GetEnvironmentVariable(name);
        }

        public void Dispose()
        {
        }
    }
}
