/*
 * Named tempo bands, each with a start, an end and its own song list, built once into a shared
 * static list.
 */
using System.Collections.Generic;

namespace tordaVel.Models
{
	public class BPMRange
	{
		private static readonly List<BPMRange> all = new List<BPMRange>();


		public BPMRange(string name, int start, int end)
		{
			Name = name;
			Start = start;
			End = end;

			Songs = new List<ISong>();
		}


		public string Name
		{
			get;
			private set;
		}

		public int Start
		{
			get;
			private set;
		}

		public int End
		{
			get;
			private set;
		}

		public List<ISong> Songs
		{
			get;
			private set;
		}



		public static List<BPMRange> All
		{
			get
			{
				// The list is filled only when it is empty, so every access returns the same
				// thirteen instances, and songs added to their lists stay there.
				if (all.Count == 0)
				{
					// Adjacent bands share a boundary: 70 is the end of the first band and the
					// start of the second. Nothing in this class assigns songs to bands.
					all.Add(new BPMRange("< 70 BPM", 0, 70));
					all.Add(new BPMRange("70-80 BPM", 70, 80));
					all.Add(new BPMRange("80-90 BPM", 80, 90));
					all.Add(new BPMRange("90-100 BPM", 90, 100));
					all.Add(new BPMRange("100-110 BPM", 100, 110));
					all.Add(new BPMRange("110-120 BPM", 110, 120));
					all.Add(new BPMRange("120-130 BPM", 120, 130));
					all.Add(new BPMRange("130-140 BPM", 130, 140));
					all.Add(new BPMRange("140-150 BPM", 140, 150));
					all.Add(new BPMRange("150-160 BPM", 150, 160));
					all.Add(new BPMRange("160-170 BPM", 160, 170));
					all.Add(new BPMRange("170-180 BPM", 170, 180));
					all.Add(new BPMRange("> 180 BPM", 180, int.MaxValue));
				}
				return all;
			}
		}

	}
}
