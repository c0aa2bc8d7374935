// Stand-in for the game's server: the settings popup's openallstage (opens every stage with the stars asked for).
using System;

namespace GameServer
{
	public partial class Server
	{
		// Every episode and stage becomes open, each stage cleared with at least req.star stars;
		// better records stay.
		ToC_openallstage openallstage(User user, ToS_openallstage req)
		{
			if (req.star < 1 || req.star > 3)
				throw new ServerError((int)ServerResultCode.INVALID_REQUEST_VALUES, "ERROR_INVALID_REQUEST", "star " + req.star);
			int episodes = EpisodeCount();
			int stages = episodes * StagesPerEpisode;
			for (int stage = 1; stage <= stages; stage++) {
				StageRecord rec = user.StageRecord(stage);
				rec.star = Math.Max(rec.star, req.star);
			}
			user.openedEpisode = Math.Max(user.openedEpisode, episodes);
			user.stageMaxOpen = Math.Max(user.stageMaxOpen, stages);
			return new ToC_openallstage();
		}
	}
}
