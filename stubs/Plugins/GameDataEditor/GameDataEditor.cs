// Stand-in for the GameDataEditor plugin: the game only imports its namespace and calls none of it.
namespace GameDataEditor
{
}
