// Stand-in for the SimpleJSON library: the game only imports its namespace and calls none of it.
namespace SimpleJSON
{
}
