/*
 * Delegate signature for handlers receiving a sender and Norvinia ElapsedEventArgs.
 */
namespace Norvinia.DateAndTime
{
	public delegate void ElapsedEventHandler(object sender, Norvinia.DateAndTime.ElapsedEventArgs e);	
}
