using System.Collections.Generic;
using System.IO;

namespace ApplicationLayer
{
	public interface IFileHandler
	{
		string GetPersonalPath();
		/// <summary>Creates the folder personal path + name, e.g. "/commercialCache/".</summary>
		void CreateFolder(string name);
		/// <summary>The bare names of the files in the folder.</summary>
		List<string> GetFilesInFolder(string directory);
		void SaveFile(string path, MemoryStream content);
	}
}
