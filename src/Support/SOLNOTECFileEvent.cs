/*
 * Mutable record of one file-system change: its kind, the item's full and relative path, folder
 * and name, whether it is a directory, and its previous location for a rename. ToString shows the
 * kind and relative path, adding the old relative path only for Renamed, as in "Renamed docs/a.txt
 * -> docs/b.txt".
 */
namespace SOLNOTEC.Support
{
    public class SOLNOTECFileEvent
    {
        private SOLNOTECFileChange change_;
        private string fullPath_;
        private string relativePath_;
        private string folder_;
        private string name_;
        private bool isDirectory_;
        private string oldFullPath_;
        private string oldRelativePath_;
        private string oldName_;

        public SOLNOTECFileEvent() {}

        //  describes the change

        public SOLNOTECFileChange change { get => change_; set => change_ = value; }

        //  full-path, directory and name of file

        public string fullPath { get => fullPath_; set => fullPath_ = value; }
        public string relativePath { get => relativePath_; set => relativePath_ = value; }
        public string folder { get => folder_; set => folder_ = value; }
        public string name { get => name_; set => name_ = value; }

        public bool isDirectory { get => isDirectory_; set => isDirectory_ = value; }

        //  old addresses for Renamed

        public string oldFullPath { get => oldFullPath_; set => oldFullPath_ = value; }
        public string oldRelativePath { get => oldRelativePath_; set => oldRelativePath_ = value; }
        public string oldName { get => oldName_; set => oldName_ = value; }

        public override string ToString()
        {
            // Old paths are read only for Renamed; for other kinds they are ignored even when set.
            if (change != SOLNOTECFileChange.Renamed)
                return $"{change} {relativePath}";

            return $"{change} {oldRelativePath} -> {relativePath}";
        }
    }
}
