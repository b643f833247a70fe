using Xamarin.Forms;

namespace GSystem
{
public class GSlider : GControl
{
	//Controls
	private Slider	m_slider;
	private	IGSliderAdvise	m_pAdvise;

	//Constructor
	public GSlider(int id, Slider slider, GRect orgRect, IGControlAdvise pAdvise) : base(id, slider)
	{
		m_slider = slider;
		m_pAdvise = pAdvise as IGSliderAdvise;
		m_slider.ValueChanged += OnSliderChanged;
	}

	//Destructor
	~GSlider()
	{
	}

	//Dispose
	public override void Dispose()
	{
		base.Dispose();

		if (m_slider != null) {
			m_slider.ValueChanged -= OnSliderChanged;
			m_slider = null;
		}

		m_pAdvise = null;
	}

	//Data Handling
	private void OnSliderChanged(object sender, ValueChangedEventArgs args)
	{
		if (m_pAdvise != null) {
			// The cast truncates toward zero, e.g. 3.7 is reported as 3.
			m_pAdvise.SliderMoved(this, m_id, (int)(args.NewValue));
		}
	}

	//Set range
	public void SetRange(int min, int max)
	{
		// Slider clamps Value into the new range, which can raise ValueChanged and so SliderMoved.
		// A minimum at or above the old maximum is only taken once the maximum is raised.
		if (min >= m_slider.Maximum)
			m_slider.Maximum = max;
		m_slider.Minimum = min;
		m_slider.Maximum = max;
	}

	//Set value
	public void SetValue(int value)
	{
		m_slider.Value = value;
	}
}

}
