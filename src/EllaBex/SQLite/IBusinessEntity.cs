namespace EllaBex.SQLite
{
		/// <summary>
		/// An entity stored through SQLiteDatabase and BusinessRepository; an ID of 0 means not
		/// stored yet.
		/// </summary>
		public interface IBusinessEntity
		{
				int ID { get; }
		}
}
