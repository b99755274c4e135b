/*
 * Holds one entry of a recently used file list: a path and a pinned flag, each raising its own
 * change event only when its value really changes, plus file, directory and folder names derived
 * from the path.
 */
using System;
using System.IO;

namespace Obroria.Collections
{
    public class RecentUsedItem
    {
        private string _path;
        private bool _pinned;

        public RecentUsedItem(string path, bool isPinned = false)
        {
            // The constructor stores the path as given, without the full-path normalization the
            // setter applies, and raises no event.
            _path = path;
            _pinned = isPinned;
        }

        public event EventHandler PathChanged;
        public event EventHandler PinnedChanged;

        public string Path
        {
            get
            {
                return _path;
            }
		    set
		    {
			    // The comparison uses the normalized path, so assigning a relative form of the
			    // current path raises no PathChanged.
			    string fullPath = System.IO.Path.GetFullPath(value);
			    if (_path != fullPath)
			    {
                    _path = fullPath;
				    OnPathChanged();
			    }
            }
        }

        public bool Pinned
        {
            get
            {
                return _pinned;
            }
            set
            {
                if (_pinned != value)
                {
                    _pinned = value;
                    OnPinnedChanged();
                }
            }
        }

        public string FileName
        {
            get { return System.IO.Path.GetFileName(Path); }
        }

        public string DirectoryName
        {
            get
            {
                // GetDirectoryName yields null for a root, so the path itself is used; the
                // trailing backslash is trimmed, so C:\ becomes C:.
                var dir = System.IO.Path.GetDirectoryName(Path) ?? Path;
                return dir.TrimEnd('\\');
            }
        }

        public string FolderName
        {
            get
            {
                if (DirectoryName == Path)
                    return DirectoryName;

                // Takes the last segment of the directory; for example, C:\Docs\Work\a.txt gives
                // Work.
                var dirs = DirectoryName.Split(Separators);
                return dirs.Length == 0 ? DirectoryName : dirs[dirs.Length - 1];
            }
        }

        private static readonly char[] Separators = new[] { '\\', '/' };
        private void OnPathChanged()
        {
            EventsHelper.Raise(PathChanged, this, new EventArgs());
        }

        private void OnPinnedChanged()
        {
            EventsHelper.Raise(PinnedChanged, this, new EventArgs());
        }
    }
}
