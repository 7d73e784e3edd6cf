/*
 * Declares an internal callback type that receives a ThreadProcessState value.
 */
namespace WinFormThreading
{
	internal delegate void ProgressStateDelegate( ThreadProcessState processState );
}
