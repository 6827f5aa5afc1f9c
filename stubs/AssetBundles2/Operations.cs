// Stand-in for the AssetBundles2 asset bundle manager: the operations that load a manifest and download or load a bundle.
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace AssetBundles2
{
	public class AssetBundleLoadManifestOperation
	{
		readonly string manifestName;
		readonly Task<string> fetch;
		bool done;

		internal AssetBundleLoadManifestOperation(string manifestName, Task<string> fetch)
		{
			this.manifestName = manifestName;
			this.fetch = fetch;
		}

		public bool IsDone()
		{
			if (!done && fetch.IsCompleted)
			{
				done = true;
				AssetBundleManager2.OnManifestFetched(manifestName, fetch);
			}
			return done;
		}
	}

	public class AssetBundleDownloadOperation
	{
		readonly string cachePath;
		readonly CancellationTokenSource cancel = new CancellationTokenSource();
		Task task;
		long bytesRead;
		long bytesTotal;
		bool done;

		public AssetBundle assetBundle { get; private set; }
		public string error { get; private set; }

		public float progress
		{
			get
			{
				if (done)
				{
					return 1.0f;
				}
				long total = Interlocked.Read(ref bytesTotal);
				return total > 0 ? Mathf.Clamp01((float)Interlocked.Read(ref bytesRead) / total) : 0.0f;
			}
		}

		internal AssetBundleDownloadOperation(string cachePath, AssetBundle loadedBundle)
		{
			this.cachePath = cachePath;
			error = string.Empty;
			assetBundle = loadedBundle;
			done = loadedBundle != null;
		}

		internal void StartDownload(HttpClient client, string url)
		{
			task = Download(client, url, cancel.Token);
		}

		async Task Download(HttpClient client, string url, CancellationToken token)
		{
			using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
			{
				if (!response.IsSuccessStatusCode)
				{
					throw new HttpRequestException("HTTP " + (int)response.StatusCode + " " + url);
				}
				Interlocked.Exchange(ref bytesTotal, response.Content.Headers.ContentLength ?? 0);
				Directory.CreateDirectory(Path.GetDirectoryName(cachePath));
				string partPath = cachePath + ".part";
				using (Stream input = await response.Content.ReadAsStreamAsync(token))
				using (FileStream output = File.Create(partPath))
				{
					byte[] buffer = new byte[81920];
					int read;
					while ((read = await input.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
					{
						await output.WriteAsync(buffer, 0, read, token);
						Interlocked.Add(ref bytesRead, read);
					}
				}
				File.Move(partPath, cachePath, true);
			}
		}

		internal void Abort()
		{
			cancel.Cancel();
		}

		public bool IsDone()
		{
			if (done || (task != null && !task.IsCompleted))
			{
				return done;
			}
			done = true;
			if (task != null && task.IsFaulted)
			{
				error = task.Exception.GetBaseException().Message;
			}
			else if (task != null && task.IsCanceled)
			{
				error = "aborted";
			}
			else
			{
				if (task != null)
				{
					AssetBundleManager2.AddDownloadedBytes(Interlocked.Read(ref bytesRead));
				}
				assetBundle = AssetBundle.LoadFromFile(cachePath);
				if (assetBundle == null)
				{
					error = "cannot load " + cachePath;
				}
			}
			return done;
		}
	}
}
