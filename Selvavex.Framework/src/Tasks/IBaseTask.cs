/*
 * Contract for a background task that can be enabled, started and stopped.
 */
namespace Selvavex.Framework.Tasks
{
	public interface IBaseTask
	{
		bool Enabled { get; set; }
		void Start();
		void Stop();
	}
}
