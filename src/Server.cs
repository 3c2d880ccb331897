/*
 * Plain description of a test server: domain, scheme, script, upload and download folders, id,
 * version and Location.
 */
namespace Galrotro
{
	using System;

	public class Server
	{
		public string Domain;
		public string DownloadFolderPath;
		public int Id;
		public Location Location;
		public string Scheme;
		public string Script;
		public string UploadFolderPath;
		public int Version;
		public Server()
		{

		}
	}
}
