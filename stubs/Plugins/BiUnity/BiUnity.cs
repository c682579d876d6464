// Stand-in for the BiUnity analytics plugin: the game only imports its namespace and calls none of it.
namespace BiUnity
{
}
