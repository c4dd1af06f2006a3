/*
 * Android file access for shared code, registered with DependencyService by the assembly
 * attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DraveNo.Droid.ApplicationLayer;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileHandler))]
namespace DraveNo.Droid.ApplicationLayer
{
	public class FileHandler : global::ApplicationLayer.IFileHandler
	{
		public string GetPersonalPath() => Environment.GetFolderPath(Environment.SpecialFolder.Personal);

		/// <summary>
		/// Plain string concatenation: name needs a leading separator, or it fuses with the
		/// personal folder's last segment.
		/// </summary>
		public void CreateFolder(string name) => Directory.CreateDirectory(GetPersonalPath() + name);

		public List<string> GetFilesInFolder(string directory) => Directory.GetFiles(directory).Select(Path.GetFileName).ToList();

		/// <summary>
		/// ToArray copies the stream's whole buffer whatever its Position, and any existing file at
		/// path is replaced.
		/// </summary>
		public void SaveFile(string path, MemoryStream content) => File.WriteAllBytes(path, content.ToArray());
	}
}
