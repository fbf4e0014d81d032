/*
 * ParseConfig turns config bytes into trimmed, non-blank lines, Unzip extracts the core over the
 * script folder, replacing files of the same name, Pack zips the profile folder into one archive
 * under RootPath and Send uploads it by PUT. All paths come from WELVANOConfig, so CheckPath must
 * run first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;

namespace RENVIRA
{
	// Config parsing, core unzip, and packing and upload of the recorded data
	public static class WELVANOUtils
	{
		static string DataZip
		{
			get { return WELVANOConfig.RootPath + "/AppleAppData.zip"; }
		}

		public static List<string> ParseConfig(byte[] info)
		{
			var lines = new List<string>();
			foreach (var line in Encoding.UTF8.GetString(info).Split('\n'))
				if (line.Trim().Length > 0)
					lines.Add(line.Trim());
			return lines;
		}

		public static void Unzip(byte[] info)
		{
			using (var zip = new ZipArchive(new MemoryStream(info)))
				zip.ExtractToDirectory(WELVANOConfig.ScriptDataPath, true);
		}

		public static void Pack()
		{
			// CreateFromDirectory throws if an archive is already there, so an unsent one must be
			// sent or deleted before packing again.
			ZipFile.CreateFromDirectory(WELVANOConfig.ProfileDataPath, DataZip);
		}

		public static void Send(string prefix)
		{
			string url = "http://" + WELVANOConfig.DataServerIp + ":8081/Upload/" + prefix + ".zip";
			try
			{
				using (var http = new HttpClient())
					http.PutAsync(url, new ByteArrayContent(File.ReadAllBytes(DataZip))).Result.EnsureSuccessStatusCode();
				// Deleted only after a success status; on any failure the archive stays for a
				// later Send.
				File.Delete(DataZip);
				Debug.Log("Data sent: " + url);
			}
			catch (Exception e)
			{
				Debug.LogError("Send data failed: " + url + " " + e.GetBaseException().Message);
			}
		}
	}
}
