// Stand-in for the SmartLocalization plugin: the game only imports its namespace (its texts go through Language/Localization).
namespace SmartLocalization
{
}
