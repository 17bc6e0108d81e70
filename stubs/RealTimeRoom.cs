// Stand-in for the real-time multiplayer room (the game's server): joins two copies of the game on this
// machine through the folder that the ROOM setting names. Each copy appends its packets to its own file
// there, named by its ALIAS, and the other's are handed on in order, once each, between frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public static class RealTimeRoom {
	public static string folder = Environment.GetEnvironmentVariable("ROOM") ?? Path.Combine(Path.GetTempPath(), "room");
	public static string alias = Environment.GetEnvironmentVariable("ALIAS") ?? "Player";
	static Dictionary<string, long> delivered = new Dictionary<string, long>(); // bytes handed on from each file

	// The listener answers false while it cannot take packets yet; they wait
	public static void join(Func<string, bool> listener) {
		Engine.betweenFrames += () => deliver(listener);
	}

	public static void send(string data) {
		Directory.CreateDirectory(folder);
		File.AppendAllText(Path.Combine(folder, alias), data + "\n");
	}

	static void deliver(Func<string, bool> listener) {
		if(!Directory.Exists(folder)) {
			return;
		}
		foreach(string file in Directory.GetFiles(folder)) {
			if(Path.GetFileName(file) == alias) {
				continue;
			}
			long at = delivered.GetValueOrDefault(file);
			string text;
			using(FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
				stream.Position = at;
				text = new StreamReader(stream).ReadToEnd();
			}
			int start = 0, end;
			while((end = text.IndexOf('\n', start)) >= 0 && listener(text.Substring(start, end - start))) {
				start = end + 1;
			}
			delivered[file] = at + Encoding.UTF8.GetByteCount(text.Substring(0, start));
		}
	}
}
