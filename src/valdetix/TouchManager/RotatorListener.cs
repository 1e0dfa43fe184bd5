/*
 * Callbacks for each stage of a rotation, from activation through finish.
 */
namespace valdetix.TouchManager
{
	public interface RotatorListener
	{

		void RotatorActivated();

		void RotatorProgressStarted();

		void RotationInProgress();

		void RotationFinished();
	}
}
