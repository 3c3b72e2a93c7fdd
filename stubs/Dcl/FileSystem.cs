// Stand-in for the controller data layer: the controller file system.
using System;

namespace DRAVEVIO.Robotics.Dcl
{
    public class FileSystem : IDisposable
    {
        public bool FileExists(string path)
        {
            return false;
        }

        public bool FileInfoExist(string directory, string file)
        {
            return false;
        }

        public void GetFileUsingPath(string controllerPath, string localPath)
        {
            throw new NotImplementedException();
        }

        public string GetEnvironmentVariable(string name)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
