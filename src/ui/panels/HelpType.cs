/*
 * Help topics, from how to play through each part of the game.
 */
namespace meldenex.ui.panels
{
    public enum HelpType
    {
        HowToPlay,
        Hints,
        MainScreen,
        Create,
        Extractor,
        Factory,
        Transportation,
        Cities,
        Fabricator,
        Progress
    }
}
