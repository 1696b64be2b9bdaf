/*
 * Groups the rectangles, bars and texts of one overlay and draws them rectangles first, then bars,
 * then texts, so text lands over its panels. The Init methods fill the lists with a fixed layout,
 * and elements are addressed by list index, so the order of the Add calls is the layout. Show and
 * Hide only switch the one visible flag that makes Draw skip everything.
 */
using System.Collections.Generic;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Font = System.Drawing.Font;

namespace DirXObjects
{
    public class DirXDisplay
    {
        public List<DisplayRectangle> dr = new List<DisplayRectangle>();
        public List<TextData> td = new List<TextData>();
        public List<BarData> bd = new List<BarData>();
        public bool visible = true;
        public string dir;

        public DirXDisplay(string dir)
        {
            this.dir = dir;
        }

        public void Show(int type)
        {
            visible = true;
        }

        public void Hide(bool fast)
        {
            visible = false;
        }

        public void Draw(Device device)
        {
            if (!visible) return;
            // Each element's own flag is checked as well, so a hidden slot keeps its index without
            // being drawn.
            for (int i = 0; i < dr.Count; i++) if (dr[i].visible) dr[i].Draw(device);
            for (int i = 0; i < bd.Count; i++) if (bd[i].visible) bd[i].Draw(device);
            for (int i = 0; i < td.Count; i++) if (td[i].visible) td[i].Draw(device);
        }

        // The scene HUD: 5 skill-point button, 10 idea bubble, 11-20 skill icons; texts 1 time, 2 day,
        // 3/7 name/value of the cat-5 status, 4-6 vital names, 8 idea, 9-10 attributes, 11-13 vital values.
        public void InitDisplayType05(Device device, int w, int h)
        {
            // Positions are pixels from the top-left of a w by h surface; the lower panels are
            // placed relative to h so they stay at the bottom edge.
            Font f = new Font("Verdana", 9, FontStyle.Bold);
            Color c = Color.FromArgb(220, 210, 160);
            dr.Add(new DisplayRectangle(device, 0, h - 135, 175, h - 70, 0.5f, ""));       // 0 vitals
            dr.Add(new DisplayRectangle(device, w - 140, 0, w, 50, 0.5f, ""));             // 1 clock
            dr.Add(new DisplayRectangle(device, 0, h - 165, 175, h - 135, 0.5f, ""));      // 2 cat-5 status
            dr.Add(new DisplayRectangle(device, 0, h - 70, 175, h - 30, 0.5f, ""));        // 3 attributes
            dr.Add(new DisplayRectangle(device, 180, h - 50, 500, h - 10, 0.5f, ""));      // 4 skills
            dr.Add(new DisplayRectangle(device, 150, h - 165, 175, h - 140, 0.4f, ""));    // 5 skill point
            // Slots 6 to 9 are hidden, zero-sized placeholders that keep the idea bubble at index
            // 10 and the icons at 11 to 20.
            for (int i = 6; i < 10; i++) { dr.Add(new DisplayRectangle(device, 0, 0, 0, 0, 0.5f, "")); dr[i].visible = false; }
            dr.Add(new DisplayRectangle(device, w / 2 - 150, 60, w / 2 + 150, 110, 0.4f, "")); // 10 idea
            for (int i = 0; i < 10; i++)
            {
                // Icons are 30 pixels wide on a 31-pixel pitch. For example, i 9 spans x 464 to
                // 494, inside the skills panel's right edge at 500.
                dr.Add(new DisplayRectangle(device, 185 + i * 31, h - 45, 215 + i * 31, h - 15, 0.4f, ""));
                dr[11 + i].visible = false;
            }
            // Everything gets the dark panel colour first; only then are the button and the bubble
            // lightened. Each SetColor rebuilds that quad's buffer.
            foreach (DisplayRectangle r in dr) r.SetColor(device, 40, 36, 50);
            dr[5].SetColor(device, 255, 255, 255);
            dr[10].SetColor(device, 240, 240, 220);

            // Text 0 is the plus sign, drawn in black over the white skill-point button.
            td.Add(new TextData(device, "+", 157, h - 162, f, Color.Black));
            td.Add(new TextData(device, "", w - 120, 8, f, c));
            td.Add(new TextData(device, "", w - 120, 26, f, c));
            td.Add(new TextData(device, "", 8, h - 160, f, c));
            // Texts 4 to 6 sit on 15-pixel rows from h-130, matching texts 11 to 13 in the column
            // at x 135.
            for (int i = 0; i < 3; i++) td.Add(new TextData(device, "", 8, h - 130 + i * 15, f, c));
            td.Add(new TextData(device, "", 110, h - 160, f, c));
            td.Add(new TextData(device, "", w / 2 - 140, 75, f, Color.Black));
            // Texts 9 and 10 use 16-pixel rows inside the attributes panel.
            for (int i = 0; i < 2; i++) td.Add(new TextData(device, "", 8, h - 65 + i * 16, f, c));
            for (int i = 0; i < 3; i++) td.Add(new TextData(device, "", 135, h - 130 + i * 15, f, c));
            visible = true;
        }

        // The duel HUD: bars and names of both fighters, the hint, the result, the prompt;
        // rects 0 controls, 1 execute, 2 clemency.
        public void InitDisplayType06(Device device, int w, int h)
        {
            Font f = new Font("Verdana", 12, FontStyle.Bold);
            Color c = Color.FromArgb(220, 210, 160);
            // The right bar at w-290 ends at w-40, mirroring the left bar's 40-pixel margin; the
            // names use the same x values.
            bd.Add(new BarData(device, 40, 60, 250, 8));
            bd.Add(new BarData(device, w - 290, 60, 250, 8));
            bd[0].bar_c = Color.FromArgb(50, 150, 220);
            bd[1].bar_c = Color.FromArgb(225, 40, 85);
            td.Add(new TextData(device, "", 40, 30, f, c));
            td.Add(new TextData(device, "", w - 290, 30, f, c));
            td.Add(new TextData(device, "", w / 2 - 110, h - 40, f, c));
            td.Add(new TextData(device, "", w / 2 - 50, h / 2 - 80, new Font("Verdana", 30, FontStyle.Bold), c));
            td.Add(new TextData(device, "", w / 2 - 160, h / 2 - 20, f, c));
            // Rect 0 is a 400 by 300 box centred on screen. Rects 1 and 2 are identical 80-pixel
            // squares at that centre, told apart only by red and green.
            dr.Add(new DisplayRectangle(device, w / 2 - 200, h / 2 - 150, w / 2 + 200, h / 2 + 150, 0.4f, ""));
            dr.Add(new DisplayRectangle(device, w / 2 - 40, h / 2 - 40, w / 2 + 40, h / 2 + 40, 0.4f, ""));
            dr.Add(new DisplayRectangle(device, w / 2 - 40, h / 2 - 40, w / 2 + 40, h / 2 + 40, 0.4f, ""));
            dr[1].SetColor(device, 200, 30, 30);
            dr[2].SetColor(device, 30, 200, 60);
            visible = true;
        }
    }
}
