/// <summary>The kind of a track: a normal downhill run, or two parallel lanes raced side by side.</summary>
public enum TrackType
{
	DEFAULT,
	PARALLEL
}
