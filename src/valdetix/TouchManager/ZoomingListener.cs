/*
 * Callbacks for each stage of a zoom, from activation through finish.
 */
namespace valdetix.TouchManager
{
	public interface ZoomingListener
	{

		void ZoomingActivated();

		void ZoomingProgressStarted();

		void ZoomingInProgress();

		void ZoomingFinished();
	}
}
