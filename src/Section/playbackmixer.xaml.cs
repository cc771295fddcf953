/*
 * A stack of playback mixer units whose PanelState shows or hides the nine units PLAYBACK3 to
 * PLAYBACK19 and resizes the panel, and whose Section is copied to all ten units. Both work
 * through dependency-property change callbacks, so they run only when the value changes. The
 * constructor adjusts PLAYBACK1's margins and then sets PanelState to trigger the initial layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Camel.Section
{
	public partial class PlaybackMixer : StackPanel
	{
		#region Dependency Properties

		/// <summary>
		/// The registered default is OpenComputer, which the callback treats as wide, but a default
		/// alone never runs the callback.
		/// </summary>
		public static readonly DependencyProperty PanelStateProperty =
			DependencyProperty.Register("PanelState", typeof(PanelState),
				typeof(PlaybackMixer), new PropertyMetadata(PanelState.OpenComputer,
					new PropertyChangedCallback((d, e) =>
					{
						var mixer = d as PlaybackMixer;
						var state = (PanelState)(e.NewValue);

						// Only OpenComputer and FullOpen show the extra units.
						if (state == PanelState.OpenComputer || state == PanelState.FullOpen)
						{
							mixer.PLAYBACK3.Visibility = Visibility.Visible;
							mixer.PLAYBACK5.Visibility = Visibility.Visible;
							mixer.PLAYBACK7.Visibility = Visibility.Visible;
							mixer.PLAYBACK9.Visibility = Visibility.Visible;
							mixer.PLAYBACK11.Visibility = Visibility.Visible;
							mixer.PLAYBACK13.Visibility = Visibility.Visible;
							mixer.PLAYBACK15.Visibility = Visibility.Visible;
							mixer.PLAYBACK17.Visibility = Visibility.Visible;
							mixer.PLAYBACK19.Visibility = Visibility.Visible;
							// Ten unit widths plus PLAYBACK1's left and right margins, added once;
							// the narrow case is one width plus those margins, e.g. width 60 with
							// margins 2 and 3 gives 605 or 65.
							mixer.Width = mixer.PLAYBACK1.Width * 10 + mixer.PLAYBACK1.Margin.Left + mixer.PLAYBACK1.Margin.Right;
						}
						else
						{
							mixer.PLAYBACK3.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK5.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK7.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK9.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK11.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK13.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK15.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK17.Visibility = Visibility.Collapsed;
							mixer.PLAYBACK19.Visibility = Visibility.Collapsed;
							mixer.Width = mixer.PLAYBACK1.Width + mixer.PLAYBACK1.Margin.Left + mixer.PLAYBACK1.Margin.Right;
						}
                    })));
		
		/// <summary>
		/// Hidden units receive the section too, so they are already set when shown.
		/// </summary>
		public static readonly DependencyProperty SectionProperty =
			DependencyProperty.Register("Section", typeof(MIDI.Section),
				typeof(PlaybackMixer), new PropertyMetadata(MIDI.Section.NONE,
					new PropertyChangedCallback((d, e) =>
					{
						var mixer = d as PlaybackMixer;
						mixer.PLAYBACK1.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK3.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK5.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK7.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK9.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK11.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK13.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK15.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK17.Section = (MIDI.Section)(e.NewValue);
						mixer.PLAYBACK19.Section = (MIDI.Section)(e.NewValue);
					})));

		#endregion

		#region Public Properties

		public PanelState PanelState
		{
			set { SetValue(PanelStateProperty, value); }
			get { return (PanelState)(GetValue(PanelStateProperty)); }
		}

		public Camel.MIDI.Section Section
		{
			set { SetValue(SectionProperty, value); }
			get { return (Camel.MIDI.Section)(GetValue(SectionProperty)); }
		}

		#endregion

		#region Constructor

		public PlaybackMixer()
		{
			// The margin changes and PanelState must come after InitializeComponent, which creates
			// the named units they touch.
			this.InitializeComponent();

			// LevelMeter
			this.PLAYBACK1.PhaseButton.Margin = new Thickness(0, 13, 0, 1);
			this.PLAYBACK1.LevelMeterL.Margin = new Thickness(17, 0, 0, 0);
			this.PLAYBACK1.LevelMeterR.Margin = new Thickness(20, 0, 0, 0);
			
			// Fires the callback only if Default differs from OpenComputer.
			this.PanelState = PanelState.Default;
		}

		#endregion
	}


}
