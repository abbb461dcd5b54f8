/*
 * Builds a scrolling credits screen. On attach it loads a GUI layout, fills a tall slide control
 * with one text box per line of credits.txt, restarts looping music and resets the control's
 * timer. Each tick pauses world simulation on a server or in single-player, then runs three phases
 * chained by shared flags: a two-second fade-in of the whole window, an upward scroll of the slide
 * until it has moved past its own height, and a two-second fade-in of the two final labels. Escape
 * stops the music and requests detach, and detaching sets a map flag and clears the static
 * instance.
 */
using System;
using System.IO;
using System.Drawing;
using Engine;
using Engine.EntitySystem;
using Engine.Renderer;
using Engine.FileSystem;
using Engine.MapSystem;
using Engine.MathEx;
using Engine.UISystem;

namespace GameEntities
{
	public class CreditsWindow : Control
	{
		/// <summary>
		/// Set in OnAttach and cleared in OnDetach, so Instance is null whenever no credits window
		/// is attached.
		/// </summary>
		static CreditsWindow instance;
		Control m_creditsWindow;
		Control m_masterSlide;
		TextBox m_perm1, m_perm2;
		Control m_bg1;
		Control m_final1;
		Control m_final2;
		/// <summary>
		/// Phase flags run in order: after the fade-in m_finishInit and m_beginCreditRoll become
		/// true, m_beginCreditRoll gives way to m_finished when the scroll ends, and m_finished
		/// clears after the final fade.
		/// </summary>
		bool m_finishInit = false;
		bool m_beginCreditRoll = false;
		bool m_finished = false;
		int m_totalHeight = 0;
		int m_totalLines = 0;
		int m_totalMovingLength = 0;
		/// <summary>
		/// Current slide Y in pixels; it starts at 768 and decreases every tick of the roll.
		/// </summary>
		float m_positionControl = 768f;

		public static CreditsWindow Instance
		{
			get { return instance; }
		}

		protected override void OnAttach()
		{
			instance = this;
			base.OnAttach();

			m_creditsWindow = ControlDeclarationManager.Instance.CreateControl( "Gui" + Path.DirectorySeparatorChar + "CreditsWindow.gui" );
			Controls.Add( m_creditsWindow );
			m_masterSlide = m_creditsWindow.Controls[ "masterSlide" ];
			m_perm1 = (TextBox)m_masterSlide.Controls[ "perm1" ];
			m_perm2 = (TextBox)m_masterSlide.Controls[ "perm2" ];
			m_bg1 = m_creditsWindow.Controls[ "bg1" ];
			m_final1 = m_creditsWindow.Controls[ "final1" ];
			m_final2 = m_creditsWindow.Controls[ "final2" ];

			// LoadCredits writes to perm1, perm2, the slide and both final labels, so it must run
			// after the lookups above.
			LoadCredits();

			GameMusic.MusicStop();
			GameMusic.MusicPlay( @"Sounds" + Path.DirectorySeparatorChar + "Music" + Path.DirectorySeparatorChar + "Ambient" + Path.DirectorySeparatorChar + @"tomas_verrin_-_the_fear.ogg", true );
			// Restarting Time here makes the opening fade in OnTick count from zero.
			ResetTime();
		}

		protected override void OnDetach()
		{
			if( GameMap.Instance != null )
				GameMap.Instance.ShouldLoadCorporateDesktop = true;
			instance = null;
			
			base.OnDetach();
		}

		protected override bool OnKeyUp( KeyEvent e )
		{
			if( e.Key == EKeys.Escape )
			{
				CloseCredits();
				return true;
			}
			return base.OnKeyUp( e );
		}

		protected override void OnTick( float delta )
		{
			base.OnTick( delta );

			//cursor
			EngineApp.Instance.MouseRelativeMode = true;

			//simulation
			if( EntitySystemWorld.Instance.IsServer() || EntitySystemWorld.Instance.IsSingle() )
			{
				EntitySystemWorld.Instance.Simulation = false;
			}


			//Init
			if( !m_finishInit )
			{
				float alpha = 0;
				// Alpha ramps linearly over two seconds, so Time 1.5 gives 0.75; once Time passes
				// 2 the roll starts.
				if( Time > 0 && Time <= 2 )
					alpha = Time / 2;				
				else if( Time > 2 )
				{
					alpha = 1;
					m_finishInit = true;
					m_beginCreditRoll = true;
				}

				if( m_creditsWindow != null )
					m_creditsWindow.ColorMultiplier = new ColorValue( 1, 1, 1, alpha );
			}

			//Credit Roll Loop
			if( m_beginCreditRoll )
			{
				// With 20 file lines the total is 22 lines, or 1100 pixels, so the scroll ends at
				// -1100 after moving 1868 pixels from 768; ResetTime restarts the clock for the
				// closing fade.
				if( m_positionControl <= m_totalMovingLength )
				{
					m_beginCreditRoll = false;
					m_finished = true;
					ResetTime();
					return;
				}

				// 0.75 pixels per engine tick, whatever the frame time.
				m_positionControl -= 0.75f * delta / Entity.TickDelta;
				if( m_masterSlide != null )
				{
					m_masterSlide.Position = new Control.ScaleValue( Control.ScaleType.Pixel, new Vec2( 0, m_positionControl ) );
				}
			}
			
			//Credits Ending
			if( m_finished )
			{
				// Same two-second ramp as the opening, timed from the ResetTime called when the
				// roll ended.
				float alpha = 0;
				if( Time > 0 && Time <= 2 )
					alpha = Time / 2;
				else if( Time > 2 )
				{
					alpha = 1;
					m_finished = false;
				}

				m_final1.ColorMultiplier = new ColorValue( 1, 1, 1, alpha );
				m_final2.ColorMultiplier = new ColorValue( 1, 1, 1, alpha );
			}

		}

		void CloseCredits()
		{
			GameMusic.MusicStop();
			SetShouldDetach();
		}

		void LoadCredits()
		{
			m_perm1.Text = "TordeRia";
			m_perm2.Text = "by Jon Harlow";
			m_perm1.Font = FontManager.Instance.LoadFont( "Default", 0.07f );
			m_perm2.Font = FontManager.Instance.LoadFont( "Default", 0.05f );

			//reading writen content in credits.txt
			string file = VirtualFileSystem.ExecutableDirectoryPath + Path.DirectorySeparatorChar + "credits.txt";
			FileInfo creditsFile = new FileInfo( VirtualFileSystem.GetRealPathByVirtual( file ) );
			// Counts the two fixed heading lines, so the slide height still covers them when
			// credits.txt is absent.
			m_totalLines = 2; //Perm only!

			//storing content inside a veryy large control made with very small text boxes :D
			if( creditsFile.Exists )
			{
				TextReader reader = new StreamReader( creditsFile.ToString() );
				// File lines start 100 pixels down the slide, below the headings, and each
				// 50-pixel box sits directly under the one before.
				int ypos = 100;
				string readedLine;

				while( ( readedLine = reader.ReadLine() ) != null )
				{
					Control.ScaleValue cposition = new Control.ScaleValue( Control.ScaleType.Pixel, new Vec2( 64, ypos ) );//constant
					Control.ScaleValue csize = new Control.ScaleValue( Control.ScaleType.Pixel, new Vec2( 896, 50 ) );//constant
					TextBox finalTextField = new TextBox() { Position = cposition, Size = csize };
					//angular scripts commands
					if( readedLine.Contains( "<R>" ) )
					{
						// Only the first alignment tag found, checked as R, then C, then L, is
						// applied and removed; any other alignment tag stays in the text, and
						// untagged lines align left.
						finalTextField.TextHorizontalAlign = HorizontalAlign.Right;
						readedLine = readedLine.Replace( "<R>", string.Empty );
					}
					else if( readedLine.Contains( "<C>" ) )
					{
						finalTextField.TextHorizontalAlign = HorizontalAlign.Center;
						readedLine = readedLine.Replace( "<C>", string.Empty );
					}
					else if( readedLine.Contains( "<L>" ) )
					{
						finalTextField.TextHorizontalAlign = HorizontalAlign.Left;
						readedLine = readedLine.Replace( "<L>", string.Empty );
					}
					else
					{
						finalTextField.TextHorizontalAlign = HorizontalAlign.Left;
					}
					//font type commands
					if( readedLine.Contains( "<B>" ) )
					{
						// Size tags follow the same rule in the order B, M, S, and lines without
						// one use the small 0.035 font.
						finalTextField.Font = FontManager.Instance.LoadFont( "Default", 0.075f );
						readedLine = readedLine.Replace( "<B>", string.Empty );
					}
					else if( readedLine.Contains( "<M>" ) )
					{
						finalTextField.Font = FontManager.Instance.LoadFont( "Default", 0.055f );
						readedLine = readedLine.Replace( "<M>", string.Empty );
					}
					else if( readedLine.Contains( "<S>" ) )
					{
						finalTextField.Font = FontManager.Instance.LoadFont( "Default", 0.035f );
						readedLine = readedLine.Replace( "<S>", string.Empty );
					}
					else
					{
						finalTextField.Font = FontManager.Instance.LoadFont( "Default", 0.035f );
					}

					// Trimming drops the spaces left where tags were removed.
					finalTextField.Text = readedLine.Trim();
					m_masterSlide.Controls.Add( finalTextField );
					ypos += 50;//for new line (new control) and to avoid overlapping, 50= textbox size
					m_totalLines++;
				}
				reader.Close();
			}

			//needed for control setting up his end position
			m_totalHeight = m_totalLines * 50;
			// The scroll stops once the position reaches minus the full height, so the last line
			// has moved up out of view.
			m_totalMovingLength = -m_totalHeight;
			m_masterSlide.Size = new Control.ScaleValue( Control.ScaleType.Pixel, new Vec2( 896, m_totalHeight ) );

			m_final1.Text = "TordeRia";
			m_final2.Text = "by Jon Harlow";
		}
	}
}
