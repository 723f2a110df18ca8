using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace OBJ_FileBus
{
    /// <summary>
    /// A node of the client's tree of the server's files. A path is "\dir\file" from the root "\".
    /// Update marks a node whose local copy is older than the server's. The XML is that of the
    /// server's directory listing (FileSystemInfoRW): the element is the FileAttributes name, with
    /// name, ctime, mtime, size, and here also dsize and update, children nested.
    /// </summary>
    public class FileElement
    {
        public FileAttributes FileAttr;
        public string Name;
        public DateTime LastWriteTime;
        public DateTime CreateTime;
        public int Size;
        public int DownloadSize;
        public bool Update;
        public bool BeChanged;
        public List<FileElement> child = new List<FileElement>();
        FileElement parent;

        public FileElement()
        {
        }

        public FileElement(FileAttributes fileattr, string name)
        {
            FileAttr = fileattr;
            Name = name;
        }

        public string FullName
        {
            get { return parent == null ? Name : parent.FullName.TrimEnd('\\') + "\\" + Name; }
        }

        static string[] Split(string path)
        {
            return path.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public FileElement SelectSingleNode(string path)
        {
            FileElement fe = this;
            foreach (string name in Split(path))
            {
                fe = fe.child.Find(c => c.Name == name);
                if (fe == null)
                    return null;
            }
            return fe;
        }

        /// <summary>
        /// Puts the information of target at path, making the nodes on the way. A node whose time or
        /// size changes is marked Update. With children, target is a whole directory listing: the
        /// children of the node become those of target.
        /// </summary>
        public FileElement ToUpdate(string path, FileElement target, bool children)
        {
            FileElement fe = this;
            foreach (string name in Split(path))
            {
                FileElement c = fe.child.Find(x => x.Name == name);
                if (c == null)
                {
                    c = new FileElement(FileAttributes.Directory, name) { parent = fe, Update = true };
                    fe.child.Add(c);
                }
                fe = c;
            }
            bool changed = fe.LastWriteTime != target.LastWriteTime || fe.Size != target.Size;
            if (changed)
                fe.Update = true;
            if (changed || target.DownloadSize > 0)
                fe.DownloadSize = target.DownloadSize;
            fe.FileAttr = target.FileAttr;
            fe.LastWriteTime = target.LastWriteTime;
            fe.CreateTime = target.CreateTime;
            fe.Size = target.Size;
            if (children)
            {
                fe.child.RemoveAll(c => !target.child.Exists(t => t.Name == c.Name));
                foreach (FileElement t in target.child)
                    fe.ToUpdate(t.Name, t, false);
            }
            BeChanged = true;
            return fe;
        }

        public void SetUpdateFlag(string path, bool update)
        {
            FileElement fe = SelectSingleNode(path);
            if (fe != null)
                fe.Update = update;
            BeChanged = true;
        }

        /// <summary>
        /// A missing file leaves the node as it is. The file is opened here: XmlDocument.Load(path)
        /// would take the path for a URI and turn its backslashes into slashes.
        /// </summary>
        public void Load(string xmlpath)
        {
            if (!File.Exists(xmlpath))
                return;
            XmlDocument doc = new XmlDocument();
            using (FileStream fs = File.OpenRead(xmlpath))
                doc.Load(fs);
            Read(doc.DocumentElement);
        }

        void Read(XmlElement e)
        {
            FileAttr = (FileAttributes)Enum.Parse(typeof(FileAttributes), e.Name);
            Name = e.GetAttribute("name");
            CreateTime = DateTime.Parse(e.GetAttribute("ctime"));
            LastWriteTime = DateTime.Parse(e.GetAttribute("mtime"));
            int.TryParse(e.GetAttribute("size"), out Size);
            int.TryParse(e.GetAttribute("dsize"), out DownloadSize);
            Update = e.GetAttribute("update") == "True";
            child.Clear();
            foreach (XmlElement c in e.ChildNodes.OfType<XmlElement>())
            {
                FileElement fe = new FileElement() { parent = this };
                fe.Read(c);
                child.Add(fe);
            }
        }

        public void Save(string xmlpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(Write(doc));
            doc.Save(xmlpath);
        }

        XmlElement Write(XmlDocument doc)
        {
            XmlElement e = doc.CreateElement(FileAttr.ToString());
            e.SetAttribute("name", Name);
            e.SetAttribute("ctime", CreateTime.ToString("o"));
            e.SetAttribute("mtime", LastWriteTime.ToString("o"));
            e.SetAttribute("size", Size.ToString());
            e.SetAttribute("dsize", DownloadSize.ToString());
            e.SetAttribute("update", Update.ToString());
            foreach (FileElement c in child)
                e.AppendChild(c.Write(doc));
            return e;
        }
    }
}
