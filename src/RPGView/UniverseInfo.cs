namespace RPGView
{
    // the universe: the game's own data beside the exe
    public class UniverseInfo
    {
        public string dir = System.AppDomain.CurrentDomain.BaseDirectory + "Data\\";
    }
}
