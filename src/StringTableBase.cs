/// <summary>
/// The live-asset kind of the string tables: GameLiveAssetManager names the archive
/// "liveassets_StringTableBase.par.bin" after it.
/// </summary>
public class StringTableBase
{
}
