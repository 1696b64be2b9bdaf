/*
 * Set stores a thought, flags it new and gives it 5000 ms, which Scene's Tick counts down; HasIdea
 * holds while time remains.
 */
namespace RPGView
{
    public class Idea
    {
        public string text = "";
        public int timer = 0;
        public bool is_new = false;
        public double off_y = 0;

        public bool HasIdea { get { return timer > 0; } }
        public string GetText { get { return text; } }

        public void Set(string text)
        {
            this.text = text;
            timer = 5000;
            is_new = true;
        }
    }
}
