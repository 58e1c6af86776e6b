namespace PMAdapterInterface.commands
{
	public enum CommandID
	{
		FinishRT
	}

	public interface ICommand
	{
		bool Enabled { get; }

		void Do();

		/// <summary>
		/// Runs the command for the given context.
		/// </summary>
		void Do( int ctx );
	}

	public interface ICommandsCollection
	{
		ICommand GetCommand( CommandID id );
	}
}
