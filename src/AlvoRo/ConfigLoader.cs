/*
 * Reads the text resource "config" line by line and hands each data row to the parser registered
 * for its table. A line that starts with '#' names a table, and if it contains a parser's
 * TableKey, that parser becomes active and the next non-empty line is skipped. Each row is split
 * on tabs and passed along with the current '#' line as the key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using AlvoRo;

namespace AlvoRo
{
	public class ConfigLoader : Singleton<ConfigLoader>
	{
		List<IConfigParser> _parsers;

		/// <summary>
		/// Clear has to run first, because it is where the list is created.
		/// </summary>
		public void AddParser(IConfigParser parser)
		{
			parser.Clear();
			_parsers.Add(parser);
		}

		public void Clear()
		{
			_parsers = new List<IConfigParser>();
		}

		public void Load()
		{
			#region ReadWithResources
			TextAsset gameConfigFile = Resources.Load("config") as TextAsset;

			if(gameConfigFile==null)
			{
				Debug.LogError("Cannot open config");
				return;
			}

			string[] lines = gameConfigFile.text.Split('\n');
			#endregion


			bool skip=false;
			IConfigParser parser=null;
			string currentKey=string.Empty;
			foreach(string line in lines)
			{
				if(string.IsNullOrEmpty(line))
				{
					continue;
				}
				if(skip)
				{
					skip=false;
					continue;
				}
				if(line.Contains("#end"))
				{
					continue;
				}
				if(line[0]=='#')
				{
					currentKey=line;
					foreach(IConfigParser p in _parsers)
					{
						if(line.Contains(p.TableKey))
						{
							skip=true;
							parser=p;
						}
					}
					continue;
				}
				if(parser!=null)
				{
					parser.ParseLine(line.Split('\t'),currentKey);
				}
			}
		}
	}
}
