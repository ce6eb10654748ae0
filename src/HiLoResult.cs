/*
 * One weighted outcome: a step count, its reward per bet unit and its draw weight.
 */
namespace Engine
{
	public class HiLoResult
	{
		public int Step;
		public double Reward;
		public float Weight;
	}
}
