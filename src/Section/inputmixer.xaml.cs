/*
 * A stack of input mixer units whose PanelState decides whether the SPDIF12 and eight ADAT units
 * are shown, resizing the panel to match, and whose Section is copied to all seventeen units. Both
 * are dependency properties whose change callbacks do the work, so layout and section update only
 * when the value actually changes. The constructor builds the named units first and then sets
 * PanelState so the callback lays the panel out.
 */
using System.Windows;
using System.Windows.Controls;


namespace Camel.Section
{
	public partial class InputMixer : StackPanel
	{
		#region Dependency Properties

		/// <summary>
		/// The registered default is OpenPreAmp; since WPF calls the change callback only on a
		/// change, that default alone never runs this layout code.
		/// </summary>
		public static readonly DependencyProperty PanelStateProperty =
			DependencyProperty.Register("PanelState", typeof(PanelState),
				typeof(InputMixer), new PropertyMetadata(PanelState.OpenPreAmp,
					new PropertyChangedCallback((d, e) =>
					{

						var mixer = d as InputMixer;
						var state = (PanelState)(e.NewValue);

						// Only OpenPreAmp and FullOpen show the extra units; every other state
						// collapses them.
						if (state == PanelState.OpenPreAmp || state == PanelState.FullOpen)
						{
							mixer.SPDIF12.Visibility = Visibility.Visible;
							mixer.ADAT1.Visibility   = Visibility.Visible;
							mixer.ADAT2.Visibility   = Visibility.Visible;
							mixer.ADAT3.Visibility   = Visibility.Visible;
							mixer.ADAT4.Visibility   = Visibility.Visible;
							mixer.ADAT5.Visibility   = Visibility.Visible;
							mixer.ADAT6.Visibility   = Visibility.Visible;
							mixer.ADAT7.Visibility   = Visibility.Visible;
							mixer.ADAT8.Visibility   = Visibility.Visible;
							// Width counts 17 units of INPUT1's width, treating every unit as that
							// wide: eight inputs, SPDIF12 and eight ADAT units; the narrow case
							// keeps 8, the inputs alone.
							mixer.Width              = mixer.INPUT1.Width * 17;
						}
						else
						{
							mixer.SPDIF12.Visibility = Visibility.Collapsed;
							mixer.ADAT1.Visibility   = Visibility.Collapsed;
							mixer.ADAT2.Visibility   = Visibility.Collapsed;
							mixer.ADAT3.Visibility   = Visibility.Collapsed;
							mixer.ADAT4.Visibility   = Visibility.Collapsed;
							mixer.ADAT5.Visibility   = Visibility.Collapsed;
							mixer.ADAT6.Visibility   = Visibility.Collapsed;
							mixer.ADAT7.Visibility   = Visibility.Collapsed;
							mixer.ADAT8.Visibility   = Visibility.Collapsed;
							mixer.Width              = mixer.INPUT1.Width * 8;
						}

					})));
		
		/// <summary>
		/// Every unit, hidden ones included, gets the new section, so they are already in step when
		/// shown again.
		/// </summary>
		public static readonly DependencyProperty SectionProperty =
			DependencyProperty.Register("Section", typeof(MIDI.Section),
				typeof(InputMixer), new PropertyMetadata(MIDI.Section.NONE,
					new PropertyChangedCallback((d, e) =>
					{
						var mixer = d as InputMixer;
						mixer.INPUT1.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT2.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT3.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT4.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT5.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT6.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT7.Section   = (MIDI.Section)(e.NewValue);
						mixer.INPUT8.Section   = (MIDI.Section)(e.NewValue);
						mixer.SPDIF12.Section  = (MIDI.Section)(e.NewValue);
						mixer.ADAT1.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT2.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT3.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT4.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT5.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT6.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT7.Section    = (MIDI.Section)(e.NewValue);
						mixer.ADAT8.Section    = (MIDI.Section)(e.NewValue);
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

		public InputMixer()
		{
			this.InitializeComponent();

			// Must follow InitializeComponent because the callback touches the named units; it
			// fires here only if Default differs from OpenPreAmp.
			this.PanelState  = PanelState.Default;
		}

		#endregion
	}
}
