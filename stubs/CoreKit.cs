// Stands in for TELTATRO.CoreKit: urls, url lists, the file system, property bags, settings and strings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TELTATRO.CoreKit
{
    public interface IUrl
    {
        string Name { get; }
        string NameWithoutExtension { get; }
        string Extension { get; }
        string OpenAs { get; }
        object Tag { get; }
        string PlainFragment { get; }
        string Scheme { get; }
        bool IsLocalFile { get; }
        bool IsExternalFile { get; }
        bool IsHttp { get; }
        bool IsZipFile { get; }
        bool HasExtensionIn(string semicolonList);
        string ToFileSystemPath();
        string ToFolderPath();
        Url ToUrl();
        UrlList ToUrlList();
        IUrl ToFolder();
        IUrl ToFileOnly();
        IUrl ToExtension(string ext);
        IUrl ToRelative(IUrl baseUrl);
        IUrl AddFile(string nameAndExtension);
        IUrl AddFile(string name, string extension);
        IUrl AddFolder(string relativePath);
        bool IsPrefixOf(IUrl other);
        bool DoesFileExist();
        bool DoesDirectoryExist();
        string GetFileNameAndExtension();
        string GetFileName();
    }

    // A path with '/' separators; a folder ends with '/'. "http(s)://" and "zip:" urls keep their scheme,
    // "resources:" names a file that ships beside the program.
    public class Url : IUrl
    {
        private string mPath;

        public Url(string path)
        {
            path = path.Replace('\\', '/');
            if (path.StartsWith("resources:"))
                path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", path.Substring(10)).Replace('\\', '/');
            else if (path.StartsWith("file://"))
                path = new Uri(path).LocalPath;
            else if (Path.IsPathRooted(path) && !path.EndsWith("/") && Directory.Exists(path))
                path += "/";
            mPath = path;
        }

        public Url(IUrl folder, string relativePath) : this(Combine(folder.ToFolder().ToString(), relativePath))
        {
        }

        private static string Combine(string folder, string relative)
        {
            relative = relative.Replace('\\', '/');
            return Path.IsPathRooted(relative) ? relative : Path.GetFullPath(folder + relative).Replace('\\', '/').TrimEnd('/') + (relative.EndsWith("/") ? "/" : "");
        }

        public static IUrl UserDocumentsPath
        {
            get { return new Url(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/"); }
        }

        public string OpenAs { get; set; }
        public string PlainFragment { get; set; }
        public object Tag { get; set; }

        private bool IsFolder { get { return mPath.EndsWith("/"); } }

        public string Name { get { return Path.GetFileName(mPath.TrimEnd('/')); } }
        public string NameWithoutExtension { get { return Path.GetFileNameWithoutExtension(Name); } }
        public string Extension { get { return IsFolder ? "" : Path.GetExtension(mPath).TrimStart('.').ToLowerInvariant(); } }

        public string Scheme
        {
            get
            {
                int i = mPath.IndexOf(':');
                return i > 1 ? mPath.Substring(0, i).ToLowerInvariant() : "file";
            }
        }

        public bool IsHttp { get { return Scheme == "http" || Scheme == "https"; } }
        public bool IsZipFile { get { return Scheme == "zip"; } }
        public bool IsExternalFile { get { return Scheme != "file" && !IsZipFile; } }
        public bool IsLocalFile { get { return Scheme == "file" && Path.IsPathRooted(mPath); } }

        public bool HasExtensionIn(string semicolonList)
        {
            return !String.IsNullOrEmpty(semicolonList) && semicolonList.ToLowerInvariant().Split(';').Contains(Extension);
        }

        public string ToFileSystemPath()
        {
            return mPath.Replace('/', Path.DirectorySeparatorChar);
        }

        public string ToFolderPath()
        {
            return ToFolder().ToFileSystemPath();
        }

        public Url ToUrl()
        {
            return new Url(mPath) { OpenAs = OpenAs, PlainFragment = PlainFragment, Tag = Tag };
        }

        public UrlList ToUrlList()
        {
            return new UrlList { ToUrl() };
        }

        public IUrl ToFolder()
        {
            return IsFolder ? new Url(mPath) : new Url(mPath.Substring(0, mPath.LastIndexOf('/') + 1));
        }

        public IUrl ToFileOnly()
        {
            return new Url(mPath);
        }

        public IUrl ToExtension(string ext)
        {
            return new Url(mPath.Substring(0, mPath.Length - Path.GetExtension(mPath).Length) + "." + ext);
        }

        public IUrl ToRelative(IUrl baseUrl)
        {
            string folder = baseUrl.ToFolder().ToString();
            return new Url(mPath.StartsWith(folder) ? mPath.Substring(folder.Length) : mPath);
        }

        public IUrl AddFile(string nameAndExtension)
        {
            return new Url(this, nameAndExtension);
        }

        public IUrl AddFile(string name, string extension)
        {
            return AddFile(name + "." + extension);
        }

        public IUrl AddFolder(string relativePath)
        {
            return new Url(this, relativePath.TrimEnd('/') + "/");
        }

        public bool IsPrefixOf(IUrl other)
        {
            return other != null && other.ToString().StartsWith(ToFolder().ToString(), StringComparison.OrdinalIgnoreCase);
        }

        public void AppendFolder(string name)
        {
            mPath = ToFolder() + name + "/";
        }

        public bool DoesFileExist()
        {
            return File.Exists(ToFileSystemPath());
        }

        public bool DoesDirectoryExist()
        {
            return Directory.Exists(ToFileSystemPath());
        }

        public string GetFileNameAndExtension()
        {
            return Name;
        }

        public string GetFileName()
        {
            return NameWithoutExtension;
        }

        public override string ToString()
        {
            return mPath;
        }
    }

    public class UrlList : List<Url>
    {
        public void AddUnique(Url url)
        {
            if (!ContainsNormalized(url))
                Add(url);
        }

        public void RemoveUrls(UrlList urls)
        {
            RemoveAll(u => urls.ContainsNormalized(u));
        }

        public bool ContainsNormalized(IUrl url)
        {
            return this.Any(u => String.Equals(Path.GetFullPath(u.ToFileSystemPath()), Path.GetFullPath(url.ToFileSystemPath()), StringComparison.OrdinalIgnoreCase));
        }
    }

    public enum FileTreeOperation
    {
        Shallow,
        Deep
    }

    public enum HiddenAttributeOperation
    {
        Exclude,
        Include
    }

    public class FileSystem
    {
        public static FileSystem Shared { get; } = new FileSystem();

        public string LastExceptionString { get; private set; }

        public static bool DoesFileExist(IUrl url)
        {
            return url.DoesFileExist();
        }

        public UrlList CollectFiles(IUrl folder, string pattern = "*", FileTreeOperation op = FileTreeOperation.Shallow, HiddenAttributeOperation hidden = HiddenAttributeOperation.Exclude)
        {
            var res = new UrlList();
            if (!folder.DoesDirectoryExist())
                return res;

            foreach (string file in Directory.GetFiles(folder.ToFileSystemPath(), pattern, op == FileTreeOperation.Deep ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                if (hidden == HiddenAttributeOperation.Include || (File.GetAttributes(file) & FileAttributes.Hidden) == 0)
                    res.Add(new Url(file));
            }
            return res;
        }

        public bool TryDeleteFile(IUrl url)
        {
            try
            {
                File.Delete(url.ToFileSystemPath());
                return true;
            }
            catch (Exception ex)
            {
                LastExceptionString = ex.Message;
                return false;
            }
        }

        public void CreateDirectory(IUrl folder)
        {
            Directory.CreateDirectory(folder.ToFolderPath());
        }

        // image.png gives image.png while it is free, then image1.png, image2.png and so on.
        public IUrl GenerateUniqueUrl(IUrl url)
        {
            IUrl res = url;
            for (int i = 1; res.DoesFileExist(); i++)
                res = url.ToFolder().AddFile(url.NameWithoutExtension + i, url.Extension);
            return res;
        }

        public bool TryWriteToDisk(Stream data, IUrl target)
        {
            try
            {
                data.Position = 0;
                using (var file = File.Create(target.ToFileSystemPath()))
                    data.CopyTo(file);
                return true;
            }
            catch (Exception ex)
            {
                LastExceptionString = ex.Message;
                return false;
            }
        }

        // The capture properties of a media file are kept beside it, as <name>.<ext>.props.
        public IUrl GetFilePropertyFile(IUrl media)
        {
            return media.ToFolder().AddFile(media.GetFileNameAndExtension() + ".props");
        }
    }

    public static class GlobalVariables
    {
        public static bool IsDitaEditingSupported { get { return true; } }
        public static bool IsDitaSupported { get { return true; } }
    }

    public static class FileExtensions
    {
        public const string Image = "png;jpg;jpeg;gif;bmp;tif;tiff;ico;svg";
        public const string ReviewPackage = "catrev";
        public const string XhtmlFile = "htm;html;xhtml";
        public const string PageLayout = "catpage";
        public const string Dictionary = "dic";
    }

    public class PropertyPath
    {
        public PropertyPath(string kind, string name)
        {
            Kind = kind;
            Name = name;
        }

        public string Kind { get; private set; }
        public string Name { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as PropertyPath;
            return other != null && other.Kind == Kind && other.Name == Name;
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }

        public override string ToString()
        {
            return Kind + "/" + Name;
        }
    }

    public class PropertyBag : IEnumerable<PropertyPath>
    {
        private readonly Dictionary<PropertyPath, object> mValues = new Dictionary<PropertyPath, object>();

        public object this[PropertyPath path]
        {
            get { return mValues.TryGetValue(path, out object value) ? value : null; }
            set { mValues[path] = value; }
        }

        public object this[string key]
        {
            get { return this[new PropertyPath(null, key)]; }
            set { this[new PropertyPath(null, key)] = value; }
        }

        public void SetProperty(PropertyPath path, object value)
        {
            this[path] = value;
        }

        public void Clear()
        {
            mValues.Clear();
        }

        public void Include(PropertyBag other)
        {
            foreach (PropertyPath path in other)
                this[path] = other[path];
        }

        public bool GetBoolean(string key, bool defaultValue)
        {
            object value = this[key];
            return value == null ? defaultValue : Convert.ToBoolean(value);
        }

        public IEnumerator<PropertyPath> GetEnumerator()
        {
            return mValues.Keys.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Settings, in place of the Windows registry: lines of "key=value" in a file under the user's folder.
    public class Registry
    {
        public static Registry Shared { get; } = new Registry();

        public static string SettingsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CatapultMdiEditor", "settings.txt"); }
        }

        public string GetString(string key)
        {
            if (!File.Exists(SettingsPath))
                return null;

            string line = File.ReadAllLines(SettingsPath).FirstOrDefault(l => l.StartsWith(key + "="));
            return line?.Substring(key.Length + 1);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            string value = GetString(key);
            return value == null ? defaultValue : value.Trim().ToLowerInvariant() == "true";
        }
    }

    public class StringList : List<string>
    {
    }

    // No string tables ship, so every lookup answers with the text that it is given.
    public class StringManager
    {
        public static string Get(Type type, int id, string text)
        {
            return text;
        }

        public static string Get(StringList langs, Type type, int id, string text)
        {
            return text;
        }

        public static string GetSL(Type type, int id, string text)
        {
            return text;
        }
    }
}
