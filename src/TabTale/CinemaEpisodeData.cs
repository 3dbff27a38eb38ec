/*
 * Plain data record for one cinema episode, copied field by field through ICloneable and printed
 * by id and name only.
 */
using System;

namespace TabTale
{
    public class CinemaEpisodeData : ICloneable
    {
        public string id;
        public string name;
        public string index;
        public string videoId;
        public string previewImage;
        public string thumbnail;
		public bool coomingSoon;

		public DateTime lastDateAsNewVideo;

        public CinemaEpisodeData ()
        {}

		public object Clone ()
		{
			// Makes a shallow copy; because strings are immutable and DateTime is a value type,
			// the copy shares no mutable state with the original.
			return new CinemaEpisodeData () {
				id = id,
				name = name,
				index = index,
				videoId = videoId,
				previewImage = previewImage,
				thumbnail = thumbnail,
				coomingSoon = coomingSoon,
				lastDateAsNewVideo = lastDateAsNewVideo

			};
		}

		public override string ToString ()
		{
			return string.Format ("[CinemaEpisodeData: Id={0}, Name={1}]", id, name);
		}
    }
}
