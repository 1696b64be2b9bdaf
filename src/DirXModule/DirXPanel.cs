/*
 * Hosts a Direct3D device and drives one Camera, the HUD displays and the scene selected by
 * scene_mode. Each Tick runs ManageSpot, ManageCamera, ManageGlobal and ManageLighting to place
 * camera and lights, advances the active scene, then copies scene state into the displays. Render
 * clears, sets projection and view from the camera and draws what the mode selects. Mouse handlers
 * turn camera angles or cast picking rays, which FindIntersection cuts with a plane of constant Z.
 * InitIntro must precede InitScene, and the tick methods read scene, so they need InitScene first.
 * A device lost at Present is reset by a later Render.
 */
namespace DirXModule
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.DirectX;
    using Microsoft.DirectX.Direct3D;
    using DirXObjects;
    using Font = System.Drawing.Font;

    public class DirXPanel : Panel
    {
        /// <summary>
        /// Mouse position at the last press or handled move. Drag deltas for camera turns and map
        /// panning are measured from it, and MouseDown resets it so each drag starts from zero.
        /// </summary>
        private Point previousPoint = Point.Empty;
        private Point previousMPoint = Point.Empty;
   
        public Camera camera;
        /// <summary>
        /// Set when Present throws DeviceLostException, and cleared by a successful Reset in
        /// AttemptRecovery or by InitDevice; while it is set, Render draws nothing.
        /// </summary>
        private bool deviceLost;
        /// <summary>
        /// Kept so AttemptRecovery can Reset the device with the same settings it was created with.
        /// </summary>
        private PresentParameters presentParameters;
        public Device device = null; // Our rendering device
        public RPGView.Scene scene;
        public TacticalView.TScene tscene;
		public TacticalView.MapScene mscene;

   public DirXObjects.DirXDisplay start_disp;
   public DirXObjects.DirXDisplay menu_disp;
   public DirXObjects.DirXDisplay floating_msg;
   public DirXObjects.DirXDisplay dueling_disp;
   
   public VertexBuffer view_VB = null;
   /// <summary>
   /// Picking fills these with the world points under the cursor on the near plane (depth 0) and
   /// the far plane (depth 1). pick_direction is a point, so FindIntersection subtracts pick_source
   /// from it to get the ray direction.
   /// </summary>
   public Microsoft.DirectX.Vector3 pick_source;
   public Microsoft.DirectX.Vector3 pick_direction;
   public Microsoft.DirectX.Vector3 inters;
   public bool pick_done = false;
   public bool solid_model = true;
   public bool show_fp = true;
   public VertexBuffer bars = null;
   /// <summary>
   /// -1 when no spot camera is running; otherwise the interpolation step, 0..100, advanced by
   /// ManageSpot and held at 100.
   /// </summary>
   public int spot_timer = -1;
   /// <summary>
   /// Counts ManageDisplays calls. It times the skill-point icon blink every 25 counts and the
   /// light pulse of lighting mode 2.
   /// </summary>
   public int blick_timer = 0;
   /// <summary>
   /// True while the global map overlay is up. ManageGlobal sets and clears it from
   /// scene.gm.global_ind; while it is on, the camera is locked and mouse input goes to scene.gm.
   /// </summary>
   public bool global_mode = false;
   public bool cenzor_on = true;
   public RPGView.GameInfo scn = new RPGView.GameInfo();
   
   /// <summary>
   /// True for the orbit camera around the player. False for the eye view that ManageCamera builds
   /// from joint 2 of the player's model, which also makes Render use a wider field of view.
   /// </summary>
   public bool top_view = true;
   public bool shift_down = false;
   public int scene_mode = 0;  // 0-intro, 1-rpg scene, 2-tactical battle, 3-dueling, 4-main map 
   public bool forced_view = false;
   /// <summary>
   /// Multisample level 0 to 3, passed to CreatePresentParameters; any other value leaves
   /// multisampling at its default.
   /// </summary>
   public int antial;

   /// <summary>
   /// Button state that outlives single events. Tick hands l_mouse to the scene each tick and keeps
   /// sending scene clicks while it is true, so a held left button acts continuously.
   /// </summary>
   public bool l_mouse;
   public bool r_mouse;
   /// <summary>
   /// Four black pre-transformed vertices, built once by CenzRectangle and drawn by Render at
   /// censor points.
   /// </summary>
   private VertexBuffer cenz_rect;
   /// <summary>
   /// Scratch vector reused by Render for the screen projection of censor points and tactical
   /// objects.
   /// </summary>
   private Vector3 pos;
   private Random ra1 = new Random();
      
   /// <summary>
   /// The device must exist, and InitDevice must have set up its lights, before the camera is
   /// placed, because SetCameraPosition aims device light 0 along the view.
   /// </summary>
   public DirXPanel(int antial, string uresp_dir)
   {
      InitializeComponent();
      this.antial = antial;
      presentParameters = CreatePresentParameters(antial);
      device = new Device(
          0, DeviceType.Hardware, this,
          CreateFlags.HardwareVertexProcessing,
          new PresentParameters[] { presentParameters });

      this.InitDevice();
			// Camera takes position, up direction and look-at target in that order. Its
			// CameraPosition replaces position and up vector straight away from the default
			// angles.
			camera = new Camera( 
				new Microsoft.DirectX.Vector3( 0.0f, 0.0f, 0.0f ),	// Position
				new Microsoft.DirectX.Vector3( 0.0f, 0.0f, 0.0f ),	// Target
				new Microsoft.DirectX.Vector3( 0.0f, 0.0f, -8.0f ) );	// Direction then set automatically
            // The new distance takes effect only when SetCameraPosition(true) recomputes the
            // position, which also aims light 0 along the view.
            camera.distance = 50.0f;
			SetCameraPosition(true);

      // A reset loses render states and lights, so this handler runs InitDevice again.
      device.DeviceReset += new EventHandler(this.OnDeviceReset);

      this.MouseMove += new MouseEventHandler(this.DirXPanel_MouseMove);
      this.MouseDown += new MouseEventHandler(this.DirXPanel_MouseDown);
      this.MouseUp += new MouseEventHandler(this.DirXPanel_MouseUp);
      this.MouseWheel +=new MouseEventHandler(this.HandleMouseWheel);

      // The DeviceLost handler does nothing; loss is detected through Present in Render instead.
      device.DeviceLost += new EventHandler(this.OnDeviceLost);
        CenzRectangle(device);

       
   } // constructor
        /// <summary>
        /// Builds the four displays and the intro screen from files in the scenario's images
        /// folder, then renders one frame. InitScene later fills menu_disp and dueling_disp, which
        /// are created here, so this must run first.
        /// </summary>
        public void InitIntro(RPGView.GameInfo scn)
        {
            int ind;
            int logo_range = 0;
            // Used only to measure the name's width for centring; the drawn text gets its own
            // Font, and this one is disposed at the end.
            Font name_font = new Font("Verdana", 45, FontStyle.Bold); // measures the name
            this.scn = scn;
            start_disp = new DirXObjects.DirXDisplay(scn.auniv.dir);
            menu_disp = new DirXObjects.DirXDisplay(scn.auniv.dir);
            dueling_disp = new DirXObjects.DirXDisplay(scn.auniv.dir);
            floating_msg = new DirXObjects.DirXDisplay(scn.auniv.dir);
                                    
            // Counts intro01.bmp, intro02.bmp and so on up to the first missing number, leaving
            // ind one past the last file; Next(ind - 1) + 1 then picks 1..ind-1. Example: three
            // files give ind 4 and a pick of 1, 2 or 3. With no file at all, Next(0) returns 0 and
            // intro01.bmp is still requested.
            ind = 1;
            while (System.IO.File.Exists(string.Format(scn.ascen.dir + "images\\intro{0:00}.bmp", ind))) ind++;
            int im_ind = ra1.Next(ind - 1);
            im_ind++;

            // Same count for logo01.png and up. With no logo file, logo_id stays -1, and the
            // layout below draws the game name as text instead.
            ind = 1;
            while (System.IO.File.Exists(string.Format(scn.ascen.dir + "images\\logo{0:00}.png", ind))) ind++;
            int logo_id = -1;
            if (ind > 1)
            {
                logo_id = ra1.Next(ind - 1);
                logo_id++;
            }


            scene_mode = 0;
            // start_disp.dr[0] is the background image filling the whole panel.
            start_disp.dr.Add(new DirXObjects.DisplayRectangle(device, 0, 0, Width, Height, 0.40f, string.Format(scn.ascen.dir + "images\\intro{0:00}.bmp", im_ind)));

            // The order of these Add calls fixes the td indices: 0 is the loading text, 1 the game
            // name (or an empty slot when a logo is used), 2 the version, and 3 to 6 the blank
            // lines.
            start_disp.td.Add(new DirXObjects.TextData(device,"Loading: 0%         ", Width/2-55, Height-50, new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(70, 60, 140)));                                                                         
            if(logo_id==-1)
                start_disp.td.Add(new DirXObjects.TextData(device, scn.ascen.gname, Width / 2 - TextRenderer.MeasureText(scn.ascen.gname, name_font).Width/2, Height - 130, new Font("Verdana", 45, FontStyle.Bold), Color.FromArgb(70, 60, 140)));
            else
            {
                start_disp.td.Add(new DirXObjects.TextData(device, "", Width / 2, Height - 130, new Font("Verdana", 45, FontStyle.Bold), Color.FromArgb(70, 60, 140)));
                // The image is opened only to read its size and is disposed right after. The path
                // uses the platform's directory separator for this load.
                Image im1 = Image.FromFile(string.Format(scn.ascen.dir + "images\\logo{0:00}.png", logo_id).Replace('\\', System.IO.Path.DirectorySeparatorChar));
                // logo_range is half the logo's width when scaled to 400 pixels high, plus 20; the
                // rectangle below is exactly 400 pixels high. Example: an 800×400 image gives
                // 400/400·800/2 + 20 = 420, so the logo spans Width/2 ± 420.
                logo_range = (int)(400.0 / im1.Height * im1.Width / 2) + 20;
                im1.Dispose();
                start_disp.dr.Add(new DirXObjects.DisplayRectangle(device, Width / 2 - logo_range,Height- 460, Width/2+ logo_range, Height - 60, 0.30f, string.Format(scn.ascen.dir + "images\\logo{0:00}.png", logo_id)));
            }
            // The version text sits just right of the measured name, or 30 pixels right of the
            // logo's rectangle.
            if(logo_id==-1)
                start_disp.td.Add(new DirXObjects.TextData(device,scn.ascen.gversion, Width / 2 + TextRenderer.MeasureText(scn.ascen.gname, name_font).Width / 2 - 10, Height - 82,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(70, 60, 140)));
            else
                start_disp.td.Add(new DirXObjects.TextData(device,scn.ascen.gversion, Width / 2 + logo_range+30, Height - 90,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(70, 60, 140)));

            start_disp.td.Add(new DirXObjects.TextData(device, "                     ", Width - 200,Height-120,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(20, 70, 200)));
            start_disp.td.Add(new DirXObjects.TextData(device, "                     ", Width - 200,Height-100,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(20, 70, 200)));
            start_disp.td.Add(new DirXObjects.TextData(device,"                     ", Width - 200,Height-80,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(20, 70, 200)));
            start_disp.td.Add(new DirXObjects.TextData(device,"                     ", Width - 200,Height-60,new Font("Verdana", 12, FontStyle.Bold), Color.FromArgb(20, 70, 200)));
            name_font.Dispose();
            // Draws one intro frame immediately.
            Render();
        } // Init Intro

        /// <summary>
        /// Creates the scene for the current GameInfo and fills menu_disp and dueling_disp from its
        /// data. The tactical and map scenes are created only when the start script has an init
        /// entry for tscene. scene_mode is left at 0, so the intro stays up until a type 5 entry in
        /// scene.p.im switches modes in Tick.
        /// </summary>
        public void InitScene()
        {
            int best_sind = -1;
            scene = new RPGView.Scene(device, scn, Width, Height);
            if (scn.astart.IsScript("init", "tscene") != -1)
            {
                tscene = new TacticalView.TScene(device);
                mscene = new TacticalView.MapScene(device);
            }
 
            scene.InitData();
            menu_disp.InitDisplayType05(device, Width, Height); // Draw display
            // Each pass of the inner loop takes the first cat 1 entry after the one the previous
            // bar used, and ends the loop by setting j to Count. Bars 0, 1 and 2 thus get the
            // colours of successive cat 1 entries. Example: cat 1 entries at indices 2 and 5
            // colour the bars from 2, 5 and again 5. Grey is used only when there is no cat 1
            // entry at all.
            for(int i=0;i<3;i++)
            {
               menu_disp.bd.Add(new DirXObjects.BarData(device, 70,this.Height - 124+i*15, 60, 3));
               for (int j = 0; j < scene.p.si.Count; j++) if (scene.p.si[j].cat == 1 && best_sind<j) { best_sind = j; j = scene.p.si.Count; }
               if(best_sind==-1) menu_disp.bd[i].bar_c = Color.FromArgb(200, 200, 200);
               else menu_disp.bd[i].bar_c = Color.FromArgb(scene.p.si[best_sind].bar_r, scene.p.si[best_sind].bar_g, scene.p.si[best_sind].bar_b);
            }
            // Only the first ten skills have icon slots, menu_disp.dr[11] to dr[20]. An icon is
            // loaded only if its file exists; active skills are drawn white, and inactive ones are
            // dimmed to grey 100.
            for (int i = 0; i < scene.p.swit.Count; i++)if (i < 10)
                {
                    if (System.IO.File.Exists(scn.ascen.dir + "images\\skills\\" + scene.p.swit[i].icon))
                    menu_disp.dr[11+i].SetTexture(device,scn.ascen.dir + "images\\skills\\" + scene.p.swit[i].icon);
                    if (scene.p.swit[i].is_vis) menu_disp.dr[11 + i].visible = true;
                    if (scene.p.swit[i].is_on) menu_disp.dr[11 + i].SetColor(device,255, 255, 255);
                    else menu_disp.dr[11 + i].SetColor(device,100, 100, 100);
                }
            // The duel panel is built now but stays hidden until ManageDisplays shows it in
            // scene_mode 3.
            dueling_disp.InitDisplayType06(device, Width, Height); // Draw display
            dueling_disp.Hide(true);
            scene_mode = 0;
            l_mouse = false;
            r_mouse = false;
        } // Init Scene

        /// <summary>
        /// Sets all render states, the fog values, both lights and the frame-rate font. Runs at
        /// construction and from OnDeviceReset, because a reset discards these settings.
        /// </summary>
        public void InitDevice()
        {
            // Turn off culling, so we see the front and back of the triangle
            device.RenderState.ZBufferEnable = true;
            // Default vertex format. CreateBars and CreateCenzors switch it to TransformedColored
            // for their screen-space lines and quads.
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.RenderState.CullMode = Cull.None;
            device.RenderState.BlendOperation = BlendOperation.Add;
            // Standard alpha blending: result = source·alpha + destination·(1 - alpha).
            device.RenderState.AlphaBlendEnable = true;
            device.RenderState.SourceBlend = Blend.SourceAlpha;
            device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
            device.RenderState.ShadeMode = ShadeMode.Gouraud;
            device.RenderState.AmbientMaterialSource =
                ColorSource.Color1;


            // Fog is configured as linear from 40 to 500 but left disabled, so these values matter
            // only once FogEnable is set.
            this.device.RenderState.FogEnable = false;
            this.device.RenderState.FogVertexMode = FogMode.None;
            this.device.RenderState.FogTableMode = FogMode.Linear;
            this.device.RenderState.FogColor = Color.FromArgb(30, 40, 60);
            this.device.RenderState.FogDensity = 0.002f;
            this.device.RenderState.FogStart = 40.0f;
            this.device.RenderState.FogEnd = 500.0f;

            deviceLost = false;
            SetupLights(device);
            // The Direct3D font is created on the device, so the old pair is disposed and both
            // fonts are rebuilt on every call, including after a reset.
            if (frameRateD3DFont != null) { frameRateD3DFont.Dispose(); frameRateWinFont.Dispose(); }
            frameRateWinFont = new Font(FontFamily.GenericSerif, 10);
            frameRateD3DFont = new Microsoft.DirectX.Direct3D.Font(device,frameRateWinFont);

        } // Init Device


        public void Render()
        {
            // Recovery is tried first; if the device is still lost, the second check returns
            // before anything is drawn.
            if (deviceLost)
            {
                AttemptRecovery();
            }


            if (deviceLost)
            {
                return;
            }

            CalculateFrameRate();


            // The map mode (4) clears to black; every other mode clears to a dark grey.
            if(scene_mode!=4) device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(33, 30, 32), 1.0f, 0);
            if (scene_mode == 4) device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, Color.FromArgb(0, 0, 0), 1.0f, 0);
            if (solid_model) device.RenderState.FillMode = FillMode.Solid;
            else device.RenderState.FillMode = FillMode.WireFrame;
            device.BeginScene();

            // The eye view uses a wider field of view, π/2.3 ≈ 78° against 45°, and a nearer near
            // plane. The aspect ratio is panel width over height.
            if (top_view) device.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI / 4), ((float)Width) / Height, 0.30f, 2000.0f);
            else device.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI / 2.3), ((float)Width) / Height, 0.20f, 2000.0f);
            // The view is refreshed from the camera every frame, so camera changes made by Tick or
            // the mouse handlers show up here.
            device.Transform.View = camera.ViewMatrix;
            device.Transform.World = Matrix.Identity;
   

           

            if (scene_mode == 0) start_disp.Draw(device);

            if (scene_mode == 1 || scene_mode==3)
            {

                scene.Draw();
                if(!global_mode)menu_disp.Draw(device);
                if (global_mode) scene.gm.disp.Draw(device);
                // Floating messages are left out while gif_capture is true.
                if (!gif_capture) floating_msg.Draw(device);
                if (scene_mode == 3) dueling_disp.Draw(device);
                

                // CreateBars draws the health bars in screen space, and the view is then set to
                // identity for DrawHUD. Later projections in this method pass camera.ViewMatrix
                // explicitly, so they do not depend on that identity view. The idea text and its
                // backing are hidden during combat; ManageDisplays may show them again on the next
                // tick.
                if (!global_mode && this.scene.p.in_combat)
                {
                    CreateBars();
                    device.Transform.View = Matrix.Identity;
                    scene.p.DrawHUD();
                    menu_disp.td[8].visible = false;
                    menu_disp.dr[10].visible = false;
                }
                if (cenzor_on)
                {
                    CreateCenzors();
                    for (int i = 0; i < scene.ac.Count; i++) if (scene.ac[i].active && scene.ac[i].type == 0)
                        {
                            for (int j = 0; j < scene.ac[i].mod.cenz_pos.Count; j++)
                            {
                                pos = scene.ac[i].mod.cenz_pos[j];
                                pos.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                                device.Transform.World = Matrix.Identity * Matrix.Translation(pos);
                                device.SetStreamSource(0, this.cenz_rect, 0);
                                device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

                            }
                        }
                }
            }

            // Tactical mode: after the scene is drawn, each object's status bar is placed at its
            // projected screen position and given its hp and 1000 through Assign.
            if (scene_mode == 2)
            {
                tscene.Draw(device);


                for (int i = 0; i < tscene.so.Count; i++)
                {
                    pos = tscene.so[i].smc.Trans;
                    pos.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                    tscene.so[i].sb.Assign(device, pos, (int)tscene.so[i].hp, 1000);
                    tscene.so[i].sb.Draw(device);
                }
            }

            if (scene_mode == 4)
            {
                mscene.Draw();
            }


            // Overlay text with memory and fps, refreshed at most every 3 seconds by
            // CalculateFrameRate.
            if (show_fp) RenderFrameRate();
            device.EndScene();
            // Present is where a lost device shows up; the flag makes the next Render call
            // AttemptRecovery instead of drawing.
            try
            {
                device.Present();
            }
            catch (DeviceLostException)
            {
                deviceLost = true; 
            }
        
        } // render

        /// <summary>
        /// Optionally recomputes the camera position from its polar state, then points directional
        /// light 0 from the camera toward the target, so the scene is lit along the view. Pass
        /// false when the position was set directly, as ManageCamera does for the eye view, because
        /// CameraPosition would overwrite it.
        /// </summary>
        private void SetCameraPosition(bool move_cam)
        {
           if (move_cam) camera.CameraPosition();
           device.Lights[0].Direction = new Vector3(camera.Target.X-camera.position.X,camera.Target.Y-camera.position.Y,camera.Target.Z-camera.position.Z);
           device.Lights[0].Update();
        }

        /// <summary>
        /// One game step. ManageSpot runs before ManageCamera so the spot's locked and targeted
        /// flags are in place before the follow camera reads them. ManageLighting moves fade_timer
        /// toward 0 before the checks below read it.
        /// </summary>
        public void Tick(int step)
        {
            ManageSpot();
            ManageCamera();
            ManageGlobal();
            ManageLighting();
            // The RPG scene is frozen while a positive fade runs. JumpToTime fires on the tick the
            // fade reaches 1, so it runs once near the end of the fade.
            if (scene_mode == 1 && scene.fade_timer <= 0)
            {
                scene.Tick(step);
            }
            if (scene_mode == 1 && scene.fade_timer == 1) scene.JumpToTime();
            // Duels tick even during a fade and fall back to mode 1 once the duel is off. The
            // tactical scene returns to mode 1 when it sets exit_tmode.
            if (scene_mode == 3)
            {
                scene.Tick(step);
                if (!scene.p.duel.is_on) scene_mode = 1;
            }
            if(scene_mode==2)
            {
                tscene.Tick(step);
                if(tscene.exit_tmode) scene_mode = 1;
            }

            ManageFloatingMessages(step);
            ManageDisplays();
            scene.p.l_mouse = l_mouse;
            // While the left button is held in mode 1, a click at the current cursor position is
            // sent each tick. This is skipped while scene.p.amc.ac_targ is not -1 or the global
            // map is up.
            if (scene_mode == 1 && l_mouse && scene.p.amc.ac_targ==-1 && !global_mode) SceneClicked(PointToClient(Cursor.Position).X, PointToClient(Cursor.Position).Y);
            // Only the head of scene.p.im is checked: a type 5 entry switches scene_mode to its
            // ind and is removed, at most one per tick. Entering mode 2 clears exit_tmode so the
            // tactical scene is not left at once.
            if(scene.p.im.Count>0 && scene.p.im[0].type==5)
            {
                scene_mode = scene.p.im[0].ind;
                scene.p.im.RemoveAt(0);
                if (scene_mode == 2) tscene.exit_tmode = false;
            }
            if (scene_mode == 4)
            {
                // The map scene always advances by 1, whatever step is.
                mscene.Tick(1);
            }
        } // Tick
         
        /// <summary>
        /// Copies scene state into menu_disp each tick: clock, day, the cat 5 value, up to three
        /// cat 1 bars, up to two cat 2 lines, skill icons, the skill-point blink and the idea text.
        /// In scene_mode 3 it also fills dueling_disp. The td, bd and dr indices used here must
        /// match the layouts that InitDisplayType05 and InitDisplayType06 create.
        /// </summary>
        public void ManageDisplays()
        {
            int best_ind;

            // With time periods on, td[1] names the period for p 0 to 3, and any other p leaves
            // the old text. Otherwise it shows the clock; for example, h 7 and m 5 give "7 : 05".
            if (scene.time.per_active)
            {
                 if (scene.time.p == 0) menu_disp.td[1].text = "Morning";
                 if (scene.time.p == 1) menu_disp.td[1].text = "Midday";
                 if (scene.time.p == 2) menu_disp.td[1].text = "Afternoon";
                 if (scene.time.p == 3) menu_disp.td[1].text = "Evening";
            }
            else
            menu_disp.td[1].text = string.Format("{0} : {1:00}",scene.time.h,scene.time.m);
            menu_disp.td[2].text = string.Format("Day {0}",scene.time.d);

           
            best_ind = -1;
            // There is no break, so the last cat 5 entry wins.
            for (int i = 0; i < scene.p.si.Count; i++) if (scene.p.si[i].cat==5 ) best_ind = i;
            if(best_ind!=-1)
            {
                menu_disp.td[7].text = ((int)scene.p.si[best_ind].Val).ToString();
                menu_disp.td[3].text = scene.p.si[best_ind].disp_name;
            }

            // The first three cat 1 entries fill, by position, name td[4..6], bar bd[0..2] and
            // value td[11..13]; slots left without an entry are hidden.
            best_ind = 0; // Vital statuses!
            for (int i = 0; i < scene.p.si.Count; i++) if (scene.p.si[i].cat == 1 && best_ind < 3)
                {
                    menu_disp.td[4 + best_ind].text = scene.p.si[i].disp_name;

                    menu_disp.bd[best_ind].Update((int)scene.p.si[i].Val, scene.p.si[i].max_val);
                    menu_disp.td[11 + best_ind].text = ((int)scene.p.si[i].Val).ToString();
                    best_ind++;
                }
            for (int i = best_ind; i < 3; i++) { menu_disp.td[4 + i].visible = false; menu_disp.bd[i].visible = false;
                menu_disp.td[11 + i].visible = false;
            }
            best_ind = 0; // Attributes!
            // The first two cat 2 entries become "name: value" lines in td[9] and td[10], with the
            // value truncated to int; missing slots are hidden.
            for (int i = 0; i < scene.p.si.Count; i++) if (scene.p.si[i].cat == 2 && best_ind<2) 
                {
                    menu_disp.td[9+best_ind].text = scene.p.si[i].disp_name + ": "+(int)scene.p.si[i].Val;
                    best_ind++;
                }
            for (int i = best_ind; i < 2; i++) { menu_disp.td[9 + i].visible = false; }

            // Same icon rules as InitScene, except that icons are also hidden here when a skill is
            // not visible.
            for (int i=0;i<scene.p.swit.Count;i++)if (i < 10) 
                {
                    if(scene.p.swit[i].is_vis) menu_disp.dr[11 + i].visible = true;
                    else menu_disp.dr[11 + i].visible = false; 
                    if (scene.p.swit[i].is_on) menu_disp.dr[11 + i].SetColor(device,255, 255, 255);
                    else menu_disp.dr[11 + i].SetColor(device,100, 100, 100);
                }

            // Every 25th call, and only while a skill point is available, dr[5] flips between grey
            // 180 and white, with blick holding the current state. When no point is available, it
            // keeps whatever colour it last had.
            blick_timer++;
            if (blick_timer % 25 == 0 && scene.p.skillp_avail)
            {
                if (menu_disp.dr[5].blick == 0)
                {
                    menu_disp.dr[5].blick = 1;
                    menu_disp.dr[5].SetColor(device, 180, 180, 180);
                }
                else
                {
                    menu_disp.dr[5].blick = 0;
                    menu_disp.dr[5].SetColor(device, 255, 255, 255);
                }
            }

            // The idea text is copied only when it is new, and is_new is then cleared, so each
            // text is copied once. Its backing dr[10] shows and hides with it, and its vertical
            // offset follows idea.off_y.
            if(scene.p.idea.HasIdea)
            {
                if (scene.p.idea.is_new)
                {
                    menu_disp.td[8].text = scene.p.idea.GetText;
                    scene.p.idea.is_new = false;
                }
                menu_disp.td[8].visible = true;
                menu_disp.dr[10].visible = true;
                menu_disp.td[8].y_offs = scene.p.idea.off_y;
            }
            else
            {
                menu_disp.td[8].visible = false;
                menu_disp.dr[10].visible = false;
            }
            // Every tick the duel overlays are hidden first, then re-enabled by state. duel_phase
            // 1 with p[0].phase 15 and no execute choice shows Victory and the decision prompt;
            // phase 16 shows Defeat. An execute choice of 0 or 1 shows dr[1] or dr[2]. duel_phase
            // 2 shows the exit prompt once p[0].timer reaches 0.
            if (scene_mode == 3)
            {
               if(!dueling_disp.visible)dueling_disp.Show(0);
               dueling_disp.bd[0].Update(scene.p.duel.p[0].dval.health, scene.p.duel.p[0].dval.health_max);
               dueling_disp.bd[1].Update(scene.p.duel.p[1].dval.health, scene.p.duel.p[1].dval.health_max);

               dueling_disp.td[0].text = scene.p.duel.p[0].name;
               dueling_disp.td[1].text = scene.p.duel.p[1].name;
               dueling_disp.td[2].text = "Press SPACE see controls";
               dueling_disp.dr[0].visible = false;
               dueling_disp.dr[1].visible = false;
               dueling_disp.dr[2].visible = false;
               dueling_disp.td[3].visible = false;
               dueling_disp.td[4].visible = false;

               if (scene.p.duel.duel_phase == 1 && scene.p.duel.p[0].phase == 15 && scene.p.duel.execute == -1) 
               {
                   dueling_disp.td[3].visible = true;
                   dueling_disp.td[3].text = "Victory";
                   dueling_disp.td[3].color = System.Drawing.Color.FromArgb(80, 180, 40);
                   dueling_disp.td[4].visible = true; dueling_disp.td[4].text = "Press \"E\" or \"C\" to make decision";
               }
               if (scene.p.duel.duel_phase == 1 && scene.p.duel.p[0].phase == 16 && scene.p.duel.execute == -1) 
               {
                   dueling_disp.td[3].visible = true;
                   dueling_disp.td[3].text = "Defeat";
                   dueling_disp.td[3].color = System.Drawing.Color.FromArgb(230, 30, 40);
               }
               if (scene.p.duel.duel_phase == 1 && scene.p.duel.execute != -1)
               {
                   dueling_disp.td[3].visible = false; dueling_disp.td[4].visible = false;
                   if (scene.p.duel.execute == 0)
                   {
                       dueling_disp.dr[1].visible = true;
                   }
                   if (scene.p.duel.execute == 1)
                   {
                       dueling_disp.dr[2].visible = true;
                   }
               }
               if (scene.p.duel.duel_phase == 2)
               {
                   if (scene.p.duel.p[0].timer <= 0)
                   {
                       dueling_disp.td[4].visible = true; dueling_disp.td[4].text = "         Press any key to exit";
                   }
                   else
                   {
                       if (scene.p.duel.execute == 0)
                       {
                           dueling_disp.dr[1].visible = true;
                       }
                       if (scene.p.duel.execute == 1)
                       {
                           dueling_disp.dr[2].visible = true;
                       }
                   }
               }
            }
 

        } // Manage Displays

        /// <summary>
        /// Reacts to scene.gm.global_ind changing in scene_mode 1. On entry it saves the camera,
        /// stops the player, switches to a fixed steep view and locks the camera; on exit it
        /// unlocks and restores. It shares the camera's single backup slot with ManageSpot.
        /// </summary>
        public void ManageGlobal()
        {
            if (scene_mode == 1)
            {   
                if (!global_mode)
                {
                    if (scene.gm.global_ind != -1)
                    {
                        camera.BackupCamera();
                        scene.p.StopMove(6);
                        // angleY 5.1 has cos ≈ 0.378 and sin ≈ -0.926, so at distance 37 the
                        // camera sits about 14 units out and 34 units along -Z from the target.
                        camera.SetPolarPosition(0.0f, 5.1f, 37.0f);
                        SetCameraPosition(true);
                        global_mode = true;
                        camera.locked = true;
                        scene.gm.disp.Show(0);
                    }
                }
                if (global_mode)
                {
                    if (scene.gm.global_ind == -1)
                    {

                        camera.locked = false;
                        // RestoreBackup brings back the angles and the target;
                        // SetCameraPosition(true) then recomputes the position from them and
                        // re-aims light 0.
                        camera.RestoreBackup();
                        SetCameraPosition(true);
                        scene.gm.disp.Hide(false);

                        global_mode = false;
                    }
                }
            }
        }

        /// <summary>
        /// Turns each type 1 message in scene.fm into a screen text placed once over the speaker.
        /// It then drifts every floating text and removes each one when its timer runs out. Texts
        /// do not follow the speaker after they are created.
        /// </summary>
        public void ManageFloatingMessages(int step)
        {
            Vector3 vv;
            int ac_ind = 0;
            for (int i = 0; i < scene.fm.Count; i++) if (scene.fm[i].type == 1)
                {
                    vv = new Vector3(0.0f, 0.0f, 0.0f);
                    ac_ind = scene.fm[i].ac_ind;
                    // Transforming the origin yields just the matrix's translation. For ac_ind -1
                    // this is the player's joint 2, turned by the player's Z rotation and moved 2
                    // units along -Z. Type 0 actors use their own joint 2; types 1 and 2 use only
                    // their position.
                    if (ac_ind == -1) vv.TransformCoordinate(scene.p.mod.JointPos(2)*Matrix.RotationZ(scene.p.amc.Rot.Z) * Matrix.Translation(scene.p.amc.Trans + new Vector3(0, 0, -2))); 
                    if (ac_ind >= 0 && scene.ac[ac_ind].type == 0) vv.TransformCoordinate(scene.ac[ac_ind].mod.JointPos(2) * Matrix.RotationZ(scene.ac[ac_ind].amc.Rot.Z) * Matrix.Translation(scene.ac[ac_ind].amc.Trans + new Vector3(0, 0, -2)));
                    if (ac_ind >= 0 && (scene.ac[ac_ind].type == 1 || scene.ac[ac_ind].type == 2)) vv.TransformCoordinate(Matrix.Translation(scene.ac[ac_ind].amc.Trans + new Vector3(0, 0, -2)));
                    vv.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                    // Actor messages are pink and player messages blue.
                    floating_msg.td.Add(new DirXObjects.TextData(device, (int)vv.X, (int)vv.Y, scene.fm[i].text));
                    if(ac_ind>=0) floating_msg.td[floating_msg.td.Count - 1].color = System.Drawing.Color.FromArgb(225,40,185);
                    if (ac_ind == -1) floating_msg.td[floating_msg.td.Count - 1].color = System.Drawing.Color.FromArgb(50,150,220);
                    // Lifetime is 600 plus 10 per character, capped at 1500: 20 characters give
                    // 800, and 100 characters give 1600, capped to 1500.
                    floating_msg.td[floating_msg.td.Count - 1].timer = 600 + scene.fm[i].text.Length * 10;
                    if (floating_msg.td[floating_msg.td.Count - 1].timer > 1500) floating_msg.td[floating_msg.td.Count - 1].timer = 1500;
                    // i-- after RemoveAt makes sure the element that slid into index i is not
                    // skipped; the loop below removes expired texts the same way.
                    scene.fm.RemoveAt(i);
                    i--;
                }
            for (int i = 0; i < floating_msg.td.Count; i++)
            {
                // Per step, x_offs grows by step/17 and y_offs falls by step/10 (0.6/6).
                floating_msg.td[i].x_offs += 1.0 / 17 * step;
                floating_msg.td[i].y_offs -= 0.6 / 6 * step;
                floating_msg.td[i].timer -= step;
                if (floating_msg.td[i].timer <= 0)
                {
                    floating_msg.td.RemoveAt(i);
                    i--;
                }

            } 
        }
        /// <summary>
        /// Sets the ambient light and light 0 each tick. A positive fade_timer counts down, dimming
        /// and then brightening. A negative one counts up through a black phase with light 1 off.
        /// At 0, the scene's lighting mode and the time of day pick the colour, and SetCustLight
        /// then updates the point lights.
        /// </summary>
        public void ManageLighting()
        {
            int lvl;
            int al_r = 200, al_g = 200, al_b = 200;
            if (scene.fade_timer > 0)
            {
                scene.fade_timer--;
                // Positive fade: above 25 the level is 255 - 9·(50 - f), falling from 246 at 49 to
                // 39 at 26. At 25 and below it is 5 + 9·(25 - f), rising from 5 at 25 to 230 at 0.
                // Light 0's diffuse and specular and the ambient all take this level.
                if (scene.fade_timer > 25) al_r = 255 - 9 * (50 - scene.fade_timer);
                if (scene.fade_timer <= 25) al_r = 5 + 9 * (25 - scene.fade_timer);
                device.Lights[0].Diffuse = Color.FromArgb(al_r, al_r, al_r);
                device.Lights[0].Specular = device.Lights[0].Diffuse;
                device.RenderState.Ambient = device.Lights[0].Diffuse;
                device.Lights[0].Update();
            }
            if (scene.fade_timer < 0)
            {
                scene.fade_timer++;
                // Negative fade, with lvl = -fade_timer after the increment. At 40 and above the
                // level is 255 - 25·(50 - lvl), from 230 at 49 down to 5 at 40. From 11 to 39 it
                // is black with light 1 off. At 10 and below it is 25·(10 - lvl), rising to 250 at
                // 0 with light 1 back on. The result is clamped to 0..255.
                lvl = scene.fade_timer * -1;
                if (lvl >= 40) al_r = 255 - 25 * (50 - lvl);
                if (lvl < 40 && lvl > 10)
                {
                    al_r = 0;
                    device.Lights[1].Enabled = false;
                    device.Lights[1].Update();

                }
                if (lvl <= 10)
                {

                    al_r = 25 * (10 - lvl);

                    device.Lights[1].Enabled = true;
                    device.Lights[1].Update();
                }
                if (al_r < 0) al_r = 0;
                if (al_r > 255) al_r = 255;
                device.Lights[0].Diffuse = Color.FromArgb(al_r, al_r, al_r);
                device.Lights[0].Specular = device.Lights[0].Diffuse;
                device.RenderState.Ambient = device.Lights[0].Diffuse;
                device.Lights[0].Update();

                               

            }
            // Steady state. Lighting mode 0 is a flat 240, modes 1 and 4 follow the time of day,
            // mode 2 pulses around so.lr/lg/lb, and mode 3 uses them unchanged. Any other mode
            // keeps the default of 200.
            if (scene.fade_timer == 0)
            {
                if (scene.so.lighting == 0)
                {
                    al_r = 240;
                    al_g = 240;
                    al_b = 240;
                }
                if (scene.so.lighting == 1 || scene.so.lighting==4)
                {
                    al_r = 250;
                    al_g = 250;
                    al_b = 250;

                    if (scene.time.per_active)
                    {
                        // Period mode. Morning (p 0) uses (210,200,184), with hour 0 ramping up by
                        // the minute; for example, m 30 gives (156,152,142). Evening (p 3) is
                        // (135,123,135) in mode 1, with hour 18 fading from white; for example, m
                        // 30 gives (195,189,195). In mode 4 evening is 30.
                        if (scene.time.p == 0)
                        {
                            al_r = 210; al_g = 200; al_b = 184;
                            if (scene.time.h == 0)
                            {
                                al_r = (int)(102 + scene.time.m * 1.8);
                                al_g = (int)(104 + scene.time.m * 1.6);
                                al_b = (int)(100 + scene.time.m * 1.4);
                            }
                        }
                        if (scene.time.p == 3 && scene.so.lighting == 1)
                        {
                            al_r = 135; al_g = 123; al_b = 135;
                            if (scene.time.h == 18)
                            {
                                al_r = 255 - scene.time.m * 2;
                                al_g = (int)(255 - scene.time.m * 2.2);
                                al_b = 255 - scene.time.m * 2;
                            }
                        }
                        if (scene.time.p == 3 && scene.so.lighting == 4)
                        {
                            al_r = 30; al_g = 30; al_b = 30;
                        }

                    }
                    else
                    {
                        // Clock mode: before 5 and after 21 the level is 150. Hour 5 ramps up at
                        // 150 + 1.75 per minute, reaching 253 at m 59. Hour 21 ramps down from 255
                        // to 152 at m 59. Hours 6 to 20 keep 250.
                        if (scene.time.h < 5 || scene.time.h > 21)
                        {
                            al_r = 150;
                            al_g = 150;
                            al_b = 150;
                        }
                        if (scene.time.h == 5)
                        {
                            lvl = 150 + (int)(scene.time.m * 1.75);
                            if (lvl > 255) lvl = 255;
                            al_r = lvl;
                            al_g = lvl;
                            al_b = lvl;
                        }
                        if (scene.time.h == 21)
                        {
                            lvl = 255 - (int)(scene.time.m * 1.75);
                            if (lvl > 255) lvl = 255;
                            al_r = lvl;
                            al_g = lvl;
                            al_b = lvl;
                        }
                    }
                }
                if (scene.so.lighting == 2)
                {
                    // lvl is a triangle wave over 20 counts of blick_timer: |t mod 20 - 10|·4 runs
                    // 40, 36, … 0 … 36, and is added to each base channel.
                    lvl = Math.Abs(blick_timer % 20 - 10) * 4;
                    al_r = scene.so.lr + lvl;
                    al_g = scene.so.lg + lvl;
                    al_b = scene.so.lb + lvl;
                }
                if (scene.so.lighting == 3)
                {
                    al_r = scene.so.lr;
                    al_g = scene.so.lg;
                    al_b = scene.so.lb;
                }
                // Channels are capped at 255 only. The ambient gets the full value and light 0's
                // diffuse gets 95% of it; for example, 240 gives ambient 240 and diffuse 228.
                if (al_r > 255) al_r = 255;
                if (al_g > 255) al_g = 255;
                if (al_b > 255) al_b = 255;
                device.RenderState.Ambient = Color.FromArgb(al_r, al_g, al_b);
                al_r = (int)(al_r * 0.95); 
                al_g = (int)(al_g * 0.95);
                al_b = (int)(al_b * 0.95);
                device.Lights[0].Diffuse = Color.FromArgb(al_r,al_g,al_b);
                device.Lights[0].Update();

                // Point lights are updated only in the steady state, not during fades.
                SetCustLight();
                
            }
        }


        /// <summary>
        /// Drives the point lights listed in scene.p.lgs. A type 1 source is configured once, on
        /// its first pass, as a point light in device slot lig_ind. It is marked as on the map when
        /// its bc_pdef matches the pdef1 of an object in scene.so.bc. Each tick the slot is
        /// disabled when the source is off the map and enabled when it is on the map and switched
        /// on, and a lit type 1 source flickers.
        /// </summary>
        public void SetCustLight()
        {
            RPGView.LightSource ls;
            for (int i = 0; i < scene.p.lgs.Count; i++)
            {
                ls = scene.p.lgs[i];
                if (ls.init)
                {
                    if (ls.type == 1) //  torch
                    {
                        device.Lights[ls.lig_ind].Diffuse = Color.FromArgb(130, 90, 20);
                        device.Lights[ls.lig_ind].Specular = Color.FromArgb(0,0,0);
                        device.Lights[ls.lig_ind].Ambient = Color.FromArgb(0,0,0);
                        device.Lights[ls.lig_ind].Type = LightType.Point;
                        device.Lights[ls.lig_ind].Position = ls.pos;
                        device.Lights[ls.lig_ind].Range = ls.range;
                        device.Lights[ls.lig_ind].Attenuation1 = 0.1f;
                        device.Lights[ls.lig_ind].Enabled = ls.is_on;
                        ls.init = false;   // Check if on_map

                        for(int k=0;k<scene.so.bc.Count;k++)
                            if (ls.bc_pdef == scene.so.bc[k].pdef1)
                            {
                                ls.on_map = true;
                            }

                    }
                }
                if (device.Lights[ls.lig_ind].Enabled && !ls.on_map) device.Lights[ls.lig_ind].Enabled = false;
                if (!device.Lights[ls.lig_ind].Enabled && ls.on_map && ls.is_on) device.Lights[ls.lig_ind].Enabled = true; 
                if (ls.type > 0 && ls.is_on && ls.on_map)
                {
                    // Flicker: on roughly one tick in five (Next(100) < 20), the colour and
                    // Attenuation1 (0.08 to 0.119) are re-rolled. In an evening under lighting
                    // mode 4 the colour range is brighter, with red from 180 to 239 instead of 110
                    // to 149.
                    if (ls.type == 1 && ra1.Next(100) < 20)
                    {
                        if(scene.time.p == 3 && scene.so.lighting==4)device.Lights[ls.lig_ind].Diffuse = Color.FromArgb(180+ra1.Next(60), 110 + ra1.Next(40), 50);
                        else device.Lights[ls.lig_ind].Diffuse = Color.FromArgb(110 + ra1.Next(40), 80+ ra1.Next(20), 20);
                        device.Lights[ls.lig_ind].Attenuation1 = 0.08f + ra1.Next(40) / 1000.0f;
                        device.Lights[ls.lig_ind].Update();
                    }
                }
            
            }
        }
        
        /// <summary>
        /// Places the camera each tick according to scene_mode. It follows the player in mode 1 and
        /// in duels with duel_mode 2, unless a fade runs or the camera is locked. It leashes to the
        /// tactical player in mode 2, circles the duel centre in other duels, and looks at the map
        /// point in mode 4.
        /// </summary>
        public void ManageCamera()
        {
           Vector3 vv,vv1;
           float rpot=0.0f;
           if (scene.fade_timer <= 0 && (scene_mode == 1 ||(scene_mode == 3 && scene.p.duel.duel_mode==2)))
            {
                if (!camera.locked)
               {
 
                   // camera_mode 0 and 1 are one-shot requests: each is handled once and set back
                   // to -1. Request 1 sets angleX to the player's Z rotation plus π plus 0.40,
                   // with angleY 5.7, and releases both mouse buttons.
                   if (scene.camera_mode == 0) 
                   {
                       camera.distance=85.0f; 
                       scene.camera_mode = -1;
                       SetCameraPosition(true); 
                   }
                   if (scene.camera_mode == 1)
                   {
                       camera.SetPolarPosition(scene.p.amc.Rot.Z+3.1415f+0.40f, 5.7f, camera.distance);
                       l_mouse = false;
                       r_mouse = false;
                       scene.camera_mode = -1;
                   }

                   // rpot is the Z rotation of the object the player is acting on, used below to
                   // turn the animation's offset. It stays 0 when comp_act is out of range.
                   if (scene.p.amc.comp_act > -1 && scene.p.amc.comp_act<scene.so.bc.Count)  rpot = scene.so.bc[scene.p.amc.comp_act].rot.Z;
                   if (top_view)
                   {
                       // Orbit view: the target is 7 units along -Z from the player's position.
                       // While a spot has set targeted, the target is left to the spot.
                       vv = scene.p.amc.Trans + new Vector3(0.0f, 0.0f, -7.0f );
                       if (scene.p.anim_ind != -1 && scene.p.amc.comp_act != -1)
                       {
                           vv1 = scene.p.mod.anim.off_pos;  
                           vv1.TransformCoordinate(Matrix.RotationZ(rpot));
                           vv = vv + vv1;
                       }
                       // SetTarget keeps the angles, and SetCameraPosition(true) then rebuilds the
                       // orbit at those angles around the moved target every tick.
                       if(!camera.targeted) camera.SetTarget(vv);
                       SetCameraPosition(true);
                   }
                   else
                   {
                       vv = new Vector3(0, 0, 0);
                       // Eye view: the eye is the point (0.6, 0, -1.2) in the frame of the
                       // player's joint 2, carried through the player's Z rotation and position.
                       // The look point below is 10 units ahead in that frame, turned by view_y
                       // and view_z from mouse look.
                       vv.TransformCoordinate(Matrix.Translation(new Vector3(0.6f, 0.0f, -1.2f))*scene.p.mod.JointPosR(2)* Matrix.RotationZ(scene.p.amc.Rot.Z)*Matrix.Translation(scene.p.amc.Trans));
                        if (scene.p.anim_ind != -1 && scene.p.amc.comp_act != -1)
                       {
                           vv1 = scene.p.mod.anim.off_pos;  
                           vv1.TransformCoordinate(Matrix.RotationZ(rpot));
                           vv = vv + vv1;
                       }
                       camera.Position = vv;
                       vv = new Vector3(0, 0, 0);
                       vv.TransformCoordinate(Matrix.Translation(new Vector3(10.0f, 0.0f, -0.2f)) * Matrix.RotationY(view_y) * Matrix.RotationZ(view_z)*scene.p.mod.JointPosR(2) * Matrix.RotationZ(scene.p.amc.Rot.Z) * Matrix.Translation(scene.p.amc.Trans));
                       if (scene.p.anim_ind != -1 && scene.p.amc.comp_act != -1)
                       {
                           vv1 = scene.p.mod.anim.off_pos;  
                           vv1.TransformCoordinate(Matrix.RotationZ(rpot));
                           vv = vv + vv1;
                       }
                       // The target is blended 70/30 with the new look point each tick, which
                       // eases it toward that point: a look point jumping from 0 to 10 puts the
                       // target at 3, then 5.1, then 6.57.
                       camera.Target = 0.70f * camera.Target+0.300f*vv;
                       // false because the position was set directly; CameraPosition would replace
                       // it with the orbit position.
                       SetCameraPosition(false);
                   }
               }
            } // Focus on player

           if(scene_mode==2)
           {
               vv = tscene.ps.smc.Trans + new Vector3(0.0f, 0.0f, -7.0f);
               // Tactical leash: once the player point is more than 30 units from the target, the
               // target moves toward it until exactly 30 units remain. For example, at distance 40
               // it moves a quarter of the gap, 10 units.
               if((vv-camera.Target).Length()>30.0f)
               {
                   float dd = (vv - camera.Target).Length();
                   camera.SetTarget(camera.Target + (1.0f - 30.0f / dd) * (vv - camera.Target));
                   SetCameraPosition(true);
               }
           }
           if (scene_mode == 3 && scene.p.duel.duel_mode != 2)
           {
               // set target
               vv = new Vector3(0.0f, 0.0f, -6.0f);
               // Transforming (0,0,-6) by a translation gives cpos + (0,0,-6). The polar position
               // set below overrides any mouse rotation on every tick.
               vv.TransformCoordinate(Matrix.Translation(scene.p.duel.cpos));
               camera.SetTarget(vv);


               // set Camera Rotation
               camera.SetPolarPosition(scene.p.duel.crot.Z, 5.8f, 40.0f);

               // set Position
               SetCameraPosition(true);
               
           }
           if(scene_mode==4)
           {
               // Map mode: the target is (CamX, CamY, 0). angleY 1.57 has cos ≈ 0.0008, so the
               // camera sits almost on the Z axis through the target. 1.8 has cos ≈ -0.23 and
               // tilts the view, and because 1.8 exceeds π/2, CameraPosition picks up (0,0,1)
               // instead of (0,0,-1).
               vv = new Vector3(mscene.CamX, mscene.CamY, 0.0f);
               camera.SetTarget(vv);

               if (mscene.sys_in == -1) camera.SetPolarPosition(0.0f, 1.57f, mscene.CamD);
               else camera.SetPolarPosition(0.0f, 1.8f, mscene.CamD);
               SetCameraPosition(true);
           }
        } // Focus on Player

        /// <summary>
        /// Runs the camera of the spot that scene.aspot.running points at. On its first tick it
        /// backs up the camera and works out start and end views relative to the acting object,
        /// then moves linearly between them over 100 ticks. When no spot is active, it restores the
        /// camera and clears the flags.
        /// </summary>
        public void ManageSpot()
        {
            if (scene.aspot.running != -1 && scene.ac[scene.aspot.running].spot_act>-1)
            {
                Vector3 oo1,vv,vv2;
                DirXObjects.Spot2Info sp;
                sp = scene.ac[scene.aspot.running].Act_Spot;

                // The reference frame is the object the actor is using, with its Z replaced by the
                // map height when that is smaller. Otherwise the player's rotation and position
                // are used.
                if (scene.ac[scene.aspot.running].amc.comp_act > -1)
                {
                    oo1 = scene.so.bc[scene.ac[scene.aspot.running].amc.comp_act].rot;
                    vv2 = scene.so.bc[scene.ac[scene.aspot.running].amc.comp_act].trans;
                    if(scene.so.GetMapHeight(vv2)<vv2.Z) vv2 = new Vector3(vv2.X, vv2.Y, scene.so.GetMapHeight(vv2));
                }
                else
                {
                    oo1 = scene.p.amc.Rot;
                    vv2 = scene.p.amc.Trans;
                }

                if (spot_timer == -1 || scene.aspot.restart)   // init spot 
                {
                    // The backup is taken only on the first start, so a restart keeps the camera
                    // saved before the spot began.
                    if (spot_timer == -1) { camera.BackupCamera(); camera.targeted = false; }
                    spot_timer = 0;
                    // Interpolation runs only when both a start and an end view are set; otherwise
                    // inter_canceled is set from the start.
                    camera.interpolate = sp.Act_SD.start_cam_on && sp.Act_SD.end_cam_on;
                    camera.inter_canceled = !camera.interpolate;
                    camera.locked = sp.Act_SD.cam_locked;
                    scene.aspot.restart = false;

                    if(sp.Act_SD.start_cam_on)
                    {
                        // Camera views are stored as polar vectors (angleX, angleY, distance),
                        // with angleX offset by the object's Z rotation so the view turns with the
                        // object. Target offsets are carried through the object's Z, Y and X
                        // rotations and then its position.
                        vv = sp.Act_SD.cam_pos_start; vv.X += oo1.Z; sp.acam_pos_start = vv;
                        camera.SetPolarPosition(vv);
                        vv = new Vector3(0.0f, 0.0f, 0.0f);
                        vv.TransformCoordinate(Matrix.Translation(sp.Act_SD.cam_targ_start) * Matrix.RotationZ(oo1.Z) * Matrix.RotationY(oo1.Y) * Matrix.RotationX(oo1.X) * Matrix.Translation(vv2));
                        sp.acam_targ_start = vv;
                        camera.SetTarget(sp.acam_targ_start);
                        SetCameraPosition(true);
                    }
                    else
                    {
                        // Without a start view, the camera's current polar state and target are
                        // recorded as the start.
                        sp.acam_pos_start = new Vector3(camera.angleX,camera.angleY,camera.distance);
                        sp.acam_targ_start = camera.Target; 
                    }
                    if (sp.Act_SD.end_cam_on)
                    {
                        vv = sp.Act_SD.cam_pos_end; vv.X += oo1.Z; sp.acam_pos_end = vv;
                        vv = new Vector3(0.0f, 0.0f, 0.0f);
                        vv.TransformCoordinate(Matrix.Translation(sp.Act_SD.cam_targ_end) * Matrix.RotationZ(oo1.Z) * Matrix.RotationY(oo1.Y) * Matrix.RotationX(oo1.X) * Matrix.Translation(vv2));
                        sp.acam_targ_end = vv;
                    }
                    else
                    {
                        // Without an end view, the end equals the start.
                        sp.acam_pos_end = sp.acam_pos_start;
                        sp.acam_targ_end = sp.acam_targ_start;
                    } 
                    // targeted stops ManageCamera from moving the target back to the player.
                    if(sp.Act_SD.start_cam_on) camera.targeted = true;
                }
                if (spot_timer > -1)
                {
                    if (sp.Act_SD.end_cam_on && camera.interpolate && !camera.inter_canceled)
                    {
                        // Each polar component and the target move linearly with spot_timer/100,
                        // so at spot_timer 50 the camera is halfway in angle, distance and target.
                        // A right-drag sets inter_canceled and stops the movement, while the timer
                        // still counts up to 100.
                        vv = sp.acam_pos_start + (spot_timer / 100.0f) * (sp.acam_pos_end - sp.acam_pos_start);
                        camera.SetPolarPosition(vv);
                        vv = (sp.acam_targ_start + (spot_timer / 100.0f) * (sp.acam_targ_end - sp.acam_targ_start));
                        camera.SetTarget(vv);
                        SetCameraPosition(true);
                    }
                    spot_timer++;
                    if (spot_timer > 100) spot_timer = 100;
                }
            } // if active spot
            else
            {
                if (spot_timer > -1)  // stop spot
                {
                    // Stopping resets all spot flags, restores the saved camera when there is one,
                    // and releases both buttons, so a held click is not carried into normal play.
                    spot_timer = -1;
                    camera.locked = false;
                    camera.targeted = false;
                    camera.interpolate = false;
                    if (camera.backup) camera.RestoreBackup();
                    l_mouse = false;
                    r_mouse = false;
                }
            }
        } // Manage Spot


        /// <summary>
        /// Sends a click to the scene only when the cursor is over none of the HUD rectangles. It
        /// casts a picking ray, updates the selection, passes the ray's hit on the ground plane to
        /// the player, and resets the eye-view look offsets. Returns true when the click reached
        /// the scene.
        /// </summary>
        private bool SceneClicked(int mX, int mY)
        {
            if (CheckMouseOnDisplays(mX, mY))
            {
                Picking(mX,mY);
                scene.FindSelection(pick_source,pick_direction);
                // FindIntersection(ground_Z) hits the plane Z = -ground_Z, because
                // FindIntersection negates its argument.
                scene.p.ClickPerformed(FindIntersection(scene.ground_Z), new Vector2(mX, mY));

                view_y = 0.0f;
                view_z = 0.0f;
            }
            return CheckMouseOnDisplays(mX, mY);
        }
        
        /// <summary>
        /// Zooms only in the orbit view with an unlocked camera. Each wheel notch changes distance
        /// by Sign(Delta)/0.2 = 5 units, moving closer for a positive Delta and never going below
        /// 0. Mode 1 clamps the distance to 10..100. Mode 4 clamps it to 25..50, also pans the map
        /// the way a right-drag does, and copies the distance to mscene.CamD.
        /// </summary>
        public void HandleMouseWheel(object sender, MouseEventArgs e)
        {
            if (top_view && !camera.locked)
            {
                camera.distance = Math.Max(0.0f, camera.distance - Math.Sign(e.Delta) / 0.2f);
                if (scene_mode == 1)
                {
                    if (camera.distance > 100.0f) camera.distance = 100.0f;
                    if (camera.distance < 10.0f) camera.distance = 10.0f;
                }

                if (scene_mode == 4)
                {
                    if (camera.distance > 50.0f) camera.distance = 50.0f;
                    if (camera.distance < 25.0f) camera.distance = 25.0f;
                    // The pan limit dd is computed from the previous CamD and grows as the view
                    // closes in: CamD 50 gives 15 and CamD 25 gives 30.
                    int dd = 15 + (int)((50.0f - mscene.CamD) * 0.6);
                    mscene.CamX+=(e.Y-previousPoint.Y)/50.0f;
                    mscene.CamY +=-(e.X - previousPoint.X) / 50.0f;
                    if (mscene.CamX > dd) mscene.CamX = dd;
                    if (mscene.CamX < -dd) mscene.CamX = -dd;
                    if (mscene.CamY > dd) mscene.CamY = dd;
                    if (mscene.CamY < -dd) mscene.CamY = -dd;
                    mscene.CamD = camera.distance;
                }
                SetCameraPosition(true);
                Render();
            }
        }


      /// <summary>
      /// Resetting previousPoint makes the first drag delta zero. Focus lets the panel receive
      /// wheel and key input, and the move handler runs so that a press acts at once.
      /// </summary>
      private void DirXPanel_MouseDown(object sender, MouseEventArgs e)
      {
          previousPoint = e.Location;
          this.Focus();
          if (e.Button == MouseButtons.Right) r_mouse = true;
          if (e.Button == MouseButtons.Left) l_mouse = true;
   
          DirXPanel_MouseMove(sender, e);
          Render();
      }


      /// <summary>
      /// tip_disp.dr[2] and com_disp.dr[2] are tested on release with strict bounds, so clicks
      /// exactly on an edge miss. The scene gets MouseUp only in mode 1.
      /// </summary>
      private void DirXPanel_MouseUp(object sender, MouseEventArgs e)
      {
          if (scene != null && scene.p != null && scene.p.tip_showing != -1)
              if (e.X > scene.tip_disp.dr[2].x1 && e.Y > scene.tip_disp.dr[2].y1 && e.X < scene.tip_disp.dr[2].x2 && e.Y < scene.tip_disp.dr[2].y2)
                  scene.ShowTip(-2,true);
          if (scene != null && scene.com_disp.visible && scene.com_disp.dr[2].visible)
              if (e.X > scene.com_disp.dr[2].x1 && e.Y > scene.com_disp.dr[2].y1 && e.X < scene.com_disp.dr[2].x2 && e.Y < scene.com_disp.dr[2].y2)
                  scene.p.show_port = -2;

          if (e.Button == MouseButtons.Left) l_mouse = false;
            if (e.Button == MouseButtons.Right) r_mouse = false;
          if (scene_mode == 1) scene.MouseUp();
        }
    
      /// <summary>
      /// In modes 1 to 3, handles moves and drags unless the camera is locked while the player is
      /// not interruptable, or the global map is up. In mode 4, handles map panning and hover.
      /// previousPoint is updated only inside these branches.
      /// </summary>
      private void DirXPanel_MouseMove(object sender, MouseEventArgs e)
      {
          if (scene_mode == 1 || scene_mode == 2 || scene_mode == 3)
          {


              if ((!camera.locked || scene.p.interruptable) && !global_mode)
              {
                  if (e.Button == MouseButtons.Right && !shift_down)
                  {
                      if (top_view)
                      {
                          // Right-drag in the orbit view: 100 pixels turn the camera 1 radian.
                          // angleY is held to 4.8..6.2, where sin runs from -0.996 to -0.083, so
                          // the camera stays on the -Z side of the target, from almost along the Z
                          // axis to almost level with the target. The drag also cancels a running
                          // spot interpolation.
                          camera.angleX -= (e.X - previousPoint.X) / 100.0f;
                          camera.angleY -= (e.Y - previousPoint.Y) / 100.0f;
                          if (camera.angleY > 6.2f) camera.angleY = 6.2f;
                          if (camera.angleY < 4.8) camera.angleY = 4.8f;
                          camera.inter_canceled = true;
                          SetCameraPosition(true);
                      }
                      else
                      {

                          // Eye view: 250 pixels give one radian of look yaw (view_z) and pitch
                          // (view_y), which ManageCamera applies on the next tick.
                          view_z -= (e.X - previousPoint.X) / 250.0f;
                          view_y -= (e.Y - previousPoint.Y) / 250.0f;
                      }
                      Render();
                  }

                  // A left-drag in mode 1 sends a scene click on every move. In mode 2 the picking
                  // ray is cut with the plane Z = 0 for the tactical scene.
                  if (e.Button == MouseButtons.Left && scene_mode == 1)
                  {
                      SceneClicked(e.X, e.Y);
                      l_mouse = true;
                  }

                  if (e.Button == MouseButtons.Left && scene_mode == 2)
                  {
                      Picking(e.X, e.Y);
                      tscene.MouseDown(FindIntersection(0.00f), new Vector2(e.X, e.Y));
                      l_mouse = true;
                  }
                  // Hover selection runs whatever the button state, as long as the cursor is clear
                  // of the HUD.
                  if (CheckMouseOnDisplays(e.X, e.Y))
                  {
                      Picking(e.X, e.Y);
                      if (scene != null) scene.FindSelection(pick_source, pick_direction);
                  }
                  previousPoint = e.Location;
              } // if not global_mode
              if (global_mode)
              {
                  if (scene.gm.global_ind != -1)
                  {
                      Picking(e.X, e.Y);
                      // The global map is hit at the plane Z = 35.5 - ground_Z, since
                      // FindIntersection negates its argument.
                      scene.gm.MousePosition(FindIntersection(scene.ground_Z - 35.5f), scene.p.amc.Trans);

                      if (e.Button == MouseButtons.Left) scene.gm.MouseClick();

                  }
              }
              // Item selection runs when scene.p.occupied is 1 and the cursor is within the
              // rightmost 365 pixels. Spot options get a flag telling whether the cursor is in the
              // rightmost 250.
              if (scene != null && scene.p != null && scene.p.occupied == 1 && e.X > Width - 365) scene.FindIteSel(e.X, e.Y, l_mouse);
              if (scene != null && scene.aspot != null && scene.aspot.disp_visible) scene.aspot.FindOptSel(e.X, e.Y, l_mouse, e.X > this.Width - 250);
          }
          if (scene_mode == 4)
          {
              
              // Map panning: vertical motion moves CamX and horizontal motion moves CamY the
              // opposite way, at 50 pixels per unit, clamped to ±dd.
              if (e.Button == MouseButtons.Right)
              {
                  int dd = 15 + (int)((50.0f - mscene.CamD) * 0.6);
                    mscene.CamX+=(e.Y-previousPoint.Y)/50.0f;
                    mscene.CamY +=-(e.X - previousPoint.X) / 50.0f;
                    if (mscene.CamX > dd) mscene.CamX = dd;
                    if (mscene.CamX < -dd) mscene.CamX = -dd;
                    if (mscene.CamY > dd) mscene.CamY = dd;
                    if (mscene.CamY < -dd) mscene.CamY = -dd;
              }
              Picking(e.X, e.Y);
              // FindIntersection(-1) cuts the plane Z = 1.
              mscene.MousePosition(FindIntersection(-1), e.Button==MouseButtons.Left);
              previousPoint = e.Location;

          }
            previousMPoint = e.Location;

      } // Mouse Move
        /// <summary>
        /// Intersects the last picking ray with the plane z + z_plane = 0, that is Z = -z_plane, by
        /// solving t = -(source.Z + z_plane)/dir.Z. Example: source Z -50 and far point Z 1950 with
        /// z_plane 0 give dir.Z 2000, t 0.025 and a hit at Z 0. A ray with dir.Z of 0 gives a
        /// non-finite t.
        /// </summary>
        private Vector3 FindIntersection(float z_plane)
        {
            float a, b, c, d, t;
            Vector3 vv = new Vector3(pick_source.X, pick_source.Y, pick_source.Z);
            Vector3 dir = new Vector3(pick_direction.X - pick_source.X, pick_direction.Y - pick_source.Y, pick_direction.Z - pick_source.Z);
            a = 0.0f; b = 0.0f; c = 1.0f;
            d = z_plane;
            t = -(a * vv.X + b * vv.Y + c * vv.Z + d) / (a * dir.X + b * dir.Y + c * dir.Z);
            return new Vector3(vv.X + t * dir.X, vv.Y + t * dir.Y, vv.Z + t * dir.Z);

        }

        /// <summary>
        /// Unprojects the cursor at depth 0 and depth 1 using the projection Render last set and
        /// the current camera view. The resulting pair spans the view from the near plane to the
        /// far plane under the cursor.
        /// </summary>
        private void Picking(float mx, float my)
        {
            pick_source = new Vector3(mx, my, 0);
            pick_direction = new Vector3(mx, my, 1);
            pick_source.Unproject(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
            pick_direction.Unproject(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
            pick_done = true;
        } // Perform Picking

        /// <summary>
        /// Returns true when the point is free for the scene. Returns false when it lies inside any
        /// visible menu_disp rectangle, inside any com_disp rectangle while that display is visible
        /// (each rectangle's own visibility is not checked), or inside tip_disp.dr[2] while a tip
        /// shows. All bounds are strict.
        /// </summary>
        private bool CheckMouseOnDisplays(int X, int Y)
        {
         bool cl = true;
         for (int i = 0; i < menu_disp.dr.Count; i++)
         if (menu_disp.dr[i].visible && X > menu_disp.dr[i].x1 && Y > menu_disp.dr[i].y1 && X < menu_disp.dr[i].x2 && Y < menu_disp.dr[i].y2) { cl = false; }
         if (scene != null && scene.com_disp.visible)
             {
                 for (int i = 0; i < scene.com_disp.dr.Count; i++)
                     if (X > scene.com_disp.dr[i].x1 && Y > scene.com_disp.dr[i].y1 && X < scene.com_disp.dr[i].x2 && Y < scene.com_disp.dr[i].y2) { cl = false; }
             }
            if (scene != null && scene.p != null && scene.p.tip_showing != -1)
                   if(X > scene.tip_disp.dr[2].x1 && Y > scene.tip_disp.dr[2].y1 && X < scene.tip_disp.dr[2].x2 && Y < scene.tip_disp.dr[2].y2)  cl = false;
         return cl;

        } // check cursor


        /// <summary>
        /// Windowed presentation with a 10-bit-per-channel back buffer, discard swapping, and an
        /// automatic 24-bit depth / 8-bit stencil buffer. antial 0 to 3 selects none, 2, 4 or 8
        /// samples.
        /// </summary>
        private static PresentParameters CreatePresentParameters(int antial)
        {
            PresentParameters presentParams = new PresentParameters();

            presentParams.BackBufferFormat = Format.A2R10G10B10;
            presentParams.Windowed = true;
            presentParams.SwapEffect = SwapEffect.Discard;

            if (antial == 0) presentParams.MultiSample = MultiSampleType.None;
            if (antial == 1) presentParams.MultiSample = MultiSampleType.TwoSamples;
            if (antial == 2) presentParams.MultiSample = MultiSampleType.FourSamples;
            if (antial == 3) presentParams.MultiSample = MultiSampleType.EightSamples;

                                    
            presentParams.AutoDepthStencilFormat = DepthFormat.D24S8;
            presentParams.EnableAutoDepthStencil = true;
            return presentParams;
        } // Create Params



        /// <summary>
        /// Asks whether the default adapter supports a hardware device with this display and
        /// back-buffer format pair in full-screen mode (windowed is false). result receives the
        /// check's result code.
        /// </summary>
        public bool IsDeviceTypeOK(Format displayFmt, Format backbufferFmt, out int result)
        {
            AdapterInformation adapterInfo = Manager.Adapters.Default;
            if (Manager.CheckDeviceType(adapterInfo.Adapter,
                DeviceType.Hardware,
                displayFmt, backbufferFmt,
                false, out result))
            {
                return true;
            }
            // else...
            return false;
        }


    /// <summary>
    /// The device exists, but may have just been Reset().  Resources in
    /// Pool.Default and any other resources that were lost on Reset() should 
    /// be reinitialized here.  Other resources including static vertex 
    /// shaders may need to be reinitialized here as well.  See the DirectX
    /// Documentation for specifics to your resource or object.
    /// </summary>
    private void OnDeviceReset(object sender, EventArgs e)
    {
      // Light 0's direction goes back to the fixed value from SetupLights until the next
      // SetCameraPosition re-aims it.
      this.InitDevice();
    }

        

        /// <summary>
        /// Light 0 is the main directional light; SetCameraPosition later re-aims it along the view
        /// and ManageLighting recolours it. Light 1 is a dimmer fill pointing toward +Z, which
        /// negative fades turn off and back on.
        /// </summary>
        private void SetupLights(Device device)
        {
            // Turn on the light.
            device.RenderState.Lighting = true;
            device.RenderState.SpecularEnable = true;
            
            device.Lights[0].Diffuse = System.Drawing.Color.FromArgb(220,220,220);
            device.Lights[0].Specular = System.Drawing.Color.FromArgb(200, 200, 200);
            
            device.Lights[0].Type = LightType.Directional;
            device.Lights[0].Direction = new Vector3(-15.0f, 10.0f, -30.0f);
            device.Lights[0].Enabled = true;

            device.Lights[1].Diffuse = System.Drawing.Color.FromArgb(100, 100, 100);
            device.Lights[1].Specular = System.Drawing.Color.FromArgb(50, 50, 50);

            device.Lights[1].Type = LightType.Directional;
            device.Lights[1].Direction = new Vector3(-25.0f, -15.0f, 80.0f);
            device.Lights[1].Enabled = true;
            device.RenderState.Ambient = Color.FromArgb(220, 220, 220);
            device.RenderState.Lighting = true;

        }

        /// <summary>
        /// Fills cenz_rect once with four opaque black pre-transformed vertices, ordered for a
        /// two-triangle strip.
        /// </summary>
        public void CenzRectangle(Microsoft.DirectX.Direct3D.Device device)
        {
            CustomVertex.TransformedColored[] verts = new CustomVertex.TransformedColored[4];
            float low_y = -3.0f;
            float low_z = -2.0f;
            float high_y = 3.0f;
            float high_z = 2.0f;
            cenz_rect = new VertexBuffer(typeof(CustomVertex.TransformedColored), 4, device, Usage.WriteOnly | Usage.Dynamic, CustomVertex.TransformedColored.Format, 0);
            verts[0] = new CustomVertex.TransformedColored(0, high_y, low_z, 1, Color.FromArgb(255, 0, 0, 0).ToArgb());
            verts[1] = new CustomVertex.TransformedColored(0, high_y, high_z, 1, Color.FromArgb(255, 0, 0, 0).ToArgb());
            verts[2] = new CustomVertex.TransformedColored(0, low_y, low_z, 1, Color.FromArgb(255, 0, 0, 0).ToArgb());
            verts[3] = new CustomVertex.TransformedColored(0, low_y, high_z, 1, Color.FromArgb(255, 0, 0, 0).ToArgb());
            cenz_rect.SetData(verts, 0, 0);
        }
        /// <summary>
        /// Draws a 50-pixel health bar centred over each active enemy with occupied 2 and cai.state
        /// below 3, plus one for the player. Each bar takes 16 vertices: 4 rows of two line
        /// segments, the filled part from x1 to xt and the rest from xt to x2, with rows 0 and 3
        /// drawn black as a border. The vertex buffer is rebuilt on every call and the previous one
        /// disposed.
        /// </summary>
        public void CreateBars()
        {
            Vector3 vv;
            Color c1, c2;
            float x1, x2, xt, y1;
            int m;
            int max_scount = 16;
            int sc_count = 0;
            


            for (int i = 0; i < scene.ac.Count; i++) if (scene.ac[i].occupied == 2 && scene.ac[i].cai.state < 3 && scene.ac[i].active) sc_count++;
            // The extra slot is for the player, so sc_count is at least 1 and the branch below
            // always runs.
            sc_count++;
            


            if (sc_count > 0)
            {
                device.VertexFormat = CustomVertex.TransformedColored.Format;
                device.SetTexture(0, null);
                CustomVertex.TransformedColored[] verts = new CustomVertex.TransformedColored[sc_count * max_scount];
                if (bars != null) bars.Dispose();
                bars = new VertexBuffer(typeof(CustomVertex.TransformedColored), sc_count * max_scount, device, Usage.WriteOnly | Usage.Dynamic, CustomVertex.TransformedColored.Format, 0);
                


                m = 0;
                for (int i = 0; i < scene.ac.Count; i++) if (scene.ac[i].occupied == 2 && scene.ac[i].cai.state < 3 && scene.ac[i].active)
                    {
                        
                        vv = new Vector3(0.0f, 0.0f, 0.0f);
                        vv.TransformCoordinate(scene.ac[i].mod.JointPos(2)* Matrix.RotationZ(scene.ac[i].amc.Rot.Z) * Matrix.Translation(scene.ac[i].amc.Trans + new Vector3(0, 0, -2)));
                        vv.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                        x1 = vv.X - 25; x2 = vv.X + 25; y1 = vv.Y + 0;
                        // xt splits the bar by hp / hp_max; for example, hp 30 of 60 puts xt at x1
                        // + 25.
                        xt = x1 + ((float)scene.ac[i].cai.hp / scene.ac[i].cai.hp_max) * (x2 - x1);
                        for (int j = 0; j < 4; j++)
                        {
                            c1 = System.Drawing.Color.FromArgb(20, 200, 00);
                            c2 = System.Drawing.Color.Black;
                            // While break_ready is set, the unfilled part turns pink instead of
                            // black.
                            if (scene.ac[i].cai.break_ready) c2 = System.Drawing.Color.FromArgb(220, 100, 150);
                            if (j == 0 || j == 3) c1 = System.Drawing.Color.Black;
                            verts[max_scount * m + j * 4].Position = new Vector4(x1, y1 + j, 0.5f, 1);
                            verts[max_scount * m + j * 4].Color = c1.ToArgb();
                            verts[max_scount * m + 1 + j * 4].Position = new Vector4(xt, y1 + j, 0.5f, 1);
                            verts[max_scount * m + 1 + j * 4].Color = c1.ToArgb();

                            verts[max_scount * m + 2 + j * 4].Position = new Vector4(xt, y1 + j, 0.5f, 1);
                            verts[max_scount * m + 2 + j * 4].Color = c2.ToArgb();
                            verts[max_scount * m + 3 + j * 4].Position = new Vector4(x2, y1 + j, 0.5f, 1);
                            verts[max_scount * m + 3 + j * 4].Color = c2.ToArgb();
                        }

                        m++;
                    }
                if (scene.p.in_combat)
                {
                    vv = new Vector3(0.0f, 0.0f, 0.0f);
                    vv.TransformCoordinate(scene.p.mod.JointPos(2)* Matrix.RotationZ(scene.p.amc.Rot.Z) * Matrix.Translation(scene.p.amc.Trans + new Vector3(0, 0, -2)));
                    vv.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                    x1 = vv.X - 25; x2 = vv.X + 25; y1 = vv.Y + 0;
                    xt = x1 + ((float)scene.p.cai.HP / scene.p.cai.hp_max) * (x2 - x1);
                    for (int j = 0; j < 4; j++)
                    {
                        c1 = System.Drawing.Color.FromArgb(20, 200, 00);
                        c2 = System.Drawing.Color.Black;
                        if (j == 0 || j == 3) c1 = System.Drawing.Color.Black;
                        verts[max_scount * m + j * 4].Position = new Vector4(x1, y1 + j, 0.5f, 1);
                        verts[max_scount * m + j * 4].Color = c1.ToArgb();
                        verts[max_scount * m + 1 + j * 4].Position = new Vector4(xt, y1 + j, 0.5f, 1);
                        verts[max_scount * m + 1 + j * 4].Color = c1.ToArgb();

                        verts[max_scount * m + 2 + j * 4].Position = new Vector4(xt, y1 + j, 0.5f, 1);
                        verts[max_scount * m + 2 + j * 4].Color = c2.ToArgb();
                        verts[max_scount * m + 3 + j * 4].Position = new Vector4(x2, y1 + j, 0.5f, 1);
                        verts[max_scount * m + 3 + j * 4].Color = c2.ToArgb();
                    }


                }
                
                bars.SetData(verts, 0, 0);
                device.SetStreamSource(0, bars, 0);
                // Draws 8 line primitives per 16-vertex slot, one slot per bar.
                for (int i = 0; i < sc_count; i++) device.DrawPrimitives(PrimitiveType.LineList, i * max_scount, 8);

                 


            } // if 
        } // CreateBars

        /// <summary>
        /// Draws a black rectangle over each censor point of the player and of every active type 0
        /// actor, sized by its distance from the camera. It reuses the bars buffer, disposing and
        /// rebuilding it on each call.
        /// </summary>
        public void CreateCenzors()
        {
            Vector3 vv;
            float rr,xx,yy;
            int m;
            int sc_count = 0;
            for (int i = 0; i < scene.ac.Count; i++) if (scene.ac[i].active && scene.ac[i].type==0) sc_count+=scene.ac[i].mod.cenz_pos.Count; 
            sc_count+= scene.p.mod.cenz_pos.Count;


            if (sc_count > 0)
            {
                device.VertexFormat = CustomVertex.TransformedColored.Format;
                device.SetTexture(0, null);
                CustomVertex.TransformedColored[] verts = new CustomVertex.TransformedColored[sc_count * 4];
                   if (bars != null) bars.Dispose();
                bars = new VertexBuffer(typeof(CustomVertex.TransformedColored), sc_count * 4, device, Usage.WriteOnly | Usage.Dynamic, CustomVertex.TransformedColored.Format, 0);
                

                
                m = 0;
                for (int i = 0; i < scene.ac.Count; i++) if ( scene.ac[i].active && scene.ac[i].type == 0)
                    {
                        for (int j = 0; j < scene.ac[i].mod.cenz_pos.Count; j++)
                        {

                            vv = scene.ac[i].mod.cenz_pos[j];
                            rr = (vv-camera.position).Length();
                            // Distance is clamped to 10..100, and the half-size is 15/((rr -
                            // 10)/90 + 0.1): 150 pixels at 10, 25 at 55, and about 13.6 at 100.
                            if (rr > 100) rr = 100;
                            if (rr < 10) rr = 10;
                            vv.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                            xx = 15.0f / ((rr - 10.0f) / 90.0f + 0.1f);
                            yy = 15.0f / ((rr - 10.0f) / 90.0f + 0.1f);

                            // For actors with exactly three points, the second and third
                            // rectangles are narrowed to 85%, and their half-height becomes 85%
                            // plus 7.
                            if (j > 0 && scene.ac[i].mod.cenz_pos.Count==3)
                            {
                                xx *= 0.85f;
                                yy = yy * 0.85f + 7.0f;
                            }
                            verts[4 * m].Position = new Vector4(vv.X + xx, vv.Y - yy, 0.5f, 1);
                            verts[4 * m].Color = Color.Black.ToArgb();
                            verts[4 * m + 1].Position = new Vector4(vv.X + xx, vv.Y + yy, 0.5f, 1);
                            verts[4 * m + 1].Color = Color.Black.ToArgb();

                            verts[4 * m + 2].Position = new Vector4(vv.X - xx, vv.Y - yy, 0.5f, 1);
                            verts[4 * m + 2].Color = Color.Black.ToArgb();
                            verts[4 * m + 3].Position = new Vector4(vv.X - xx, vv.Y + yy, 0.5f, 1);
                            verts[4 * m + 3].Color = Color.Black.ToArgb();

                            m++;                        
                        }
                    }
                for (int j = 0; j < scene.p.mod.cenz_pos.Count; j++)
                {
                    vv = scene.p.mod.cenz_pos[j];
                    rr = (vv - camera.position).Length();
                    if (rr > 100) rr = 100;
                    if (rr < 10) rr = 10;
                    vv.Project(device.Viewport, device.Transform.Projection, camera.ViewMatrix, Matrix.Identity);
                    xx = 15.0f / ((rr - 10.0f) / 90.0f + 0.1f);
                    yy = 15.0f / ((rr - 10.0f) / 90.0f + 0.1f);

                    verts[4 * m].Position = new Vector4(vv.X + xx, vv.Y - yy, 0.5f, 1);
                    verts[4 * m].Color = Color.Black.ToArgb();
                    verts[4 * m + 1].Position = new Vector4(vv.X + xx, vv.Y + yy, 0.5f, 1);
                    verts[4 * m + 1].Color = Color.Black.ToArgb();
                    
                    verts[4 * m + 2].Position = new Vector4(vv.X - xx, vv.Y - yy, 0.5f, 1);
                    verts[4 * m + 2].Color = Color.Black.ToArgb();
                    verts[4 * m + 3].Position = new Vector4(vv.X - xx, vv.Y + yy, 0.5f, 1);
                    verts[4 * m + 3].Color = Color.Black.ToArgb();

                    m++;
                }
              

                bars.SetData(verts, 0, 0);
                device.SetStreamSource(0, bars, 0);
                // Each rectangle is a two-triangle strip of four vertices.
                for (int i = 0; i < sc_count; i++) device.DrawPrimitives(PrimitiveType.TriangleStrip, i * 4, 2);



            } // if 
        } // CreateCenzors






        /// <summary>
        /// Toggles between the orbit view and the eye view. Entering the eye view hides every mesh
        /// of the player's model attached to joint 2, or to a joint whose master is joint 2, where
        /// ManageCamera places the eye. Returning to the orbit view makes all meshes visible again.
        /// </summary>
        public void SwitchView()
        {
            top_view = !top_view;
            if (!top_view)
            {
                for (int i = 0; i < scene.p.mod.dm.Count; i++)
                {
                    scene.p.mod.dm[i].force_visible = true;
                    for (int j = 0; j < scene.p.mod.dm[i].mj.Count; j++)
                        if (scene.p.mod.dm[i].mj[j].mast_joint == 2 || scene.p.mod.jo[scene.p.mod.dm[i].mj[j].mast_joint].master_joint == 2)
                            scene.p.mod.dm[i].force_visible = false;
                }
            }
            if (top_view) 
            {
                for (int i = 0; i < scene.p.mod.dm.Count; i++) scene.p.mod.dm[i].force_visible = true;
            }
        
        }

        /// <summary>
        /// Saves back buffer 0 as a JPEG, appending ".jpg" to fname, then releases the surface.
        /// </summary>
        public void ScreenCapture(string fname)
        {
            Surface back;
            back = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            SurfaceLoader.Save(fname+".jpg", ImageFileFormat.Jpg, back);
            back.Dispose();
        }


   /// <summary>
   /// Left empty: loss is handled through deviceLost, which Render sets when Present fails.
   /// </summary>
   protected void OnDeviceLost(object sender, EventArgs e)
   {
   }

   /// <summary>
   /// DeviceLost means the device cannot be reset yet, so the next Render tries again.
   /// DeviceNotReset allows a Reset with the stored parameters, which raises DeviceReset and so
   /// runs InitDevice again. A Reset that throws leaves deviceLost set.
   /// </summary>
   protected void AttemptRecovery()
   {


       int hr;
   
       device.CheckCooperativeLevel(out hr);

       ResultCode resultCode = (ResultCode)hr;

       switch (resultCode)
       {
           case ResultCode.DeviceLost:
               break;

           case ResultCode.DeviceNotReset:
               try
               {
                   device.Reset(new PresentParameters[] { presentParameters });
                   deviceLost = false;
               }
               catch (DeviceLostException)
               {
               }
               break;
       }
   }

   /// <summary>
   /// _lastTime starts at DateTime's default, so the first call already updates the display, with
   /// fps 0 after a single frame.
   /// </summary>
   int _framesRendered;
   DateTime _lastTime;
   public int _fps;
   private string displaytext = "";
   private Font frameRateWinFont;
   private Microsoft.DirectX.Direct3D.Font frameRateD3DFont;
   private long totalBytesOfMemoryUsed;
   
   private System.Diagnostics.Process currentProcess;
   private void CalculateFrameRate()
   {

       _framesRendered++;
       // After 3 seconds or more, fps is frames/3 in integer division, and memory is the working
       // set in units of 10^6 bytes. For example, 95 frames give fps 31.
       if ((DateTime.Now - _lastTime).TotalSeconds >= 3.0)
       {
           _fps = _framesRendered / 3;
           _framesRendered = 0;
           _lastTime = DateTime.Now;

           currentProcess = System.Diagnostics.Process.GetCurrentProcess();
           totalBytesOfMemoryUsed = currentProcess.WorkingSet64;
           currentProcess.Dispose();
           displaytext = "Memory: " + (totalBytesOfMemoryUsed / 1000000).ToString() + "M; fps: " + _fps.ToString();




       }
   }
   /// <summary>
   /// Draws the text at the top left of the client area, wrapping at its width.
   /// </summary>
   protected void RenderFrameRate()
             {

                 // draw text
                 frameRateD3DFont.DrawText(null, displaytext, ClientRectangle, DrawTextFormat.WordBreak, Color.Maroon);
             }

   public void InitLanguage(string lang)
   {
   }

        /// <summary>
        /// When true, Render leaves out floating messages.
        /// </summary>
        public bool gif_capture = false;
        public bool scene_zoom = false;
        /// <summary>
        /// Eye-view look offsets in radians, yaw about Z and pitch about Y. Right-drag sets them
        /// and SceneClicked resets them to 0.
        /// </summary>
        public float view_z = 0.0f;
        public float view_y = 0.0f;

        /// <summary>
        /// The panel fills its parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DirXPanel
            // 
            this.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ResumeLayout(false);

        }
    }


}
