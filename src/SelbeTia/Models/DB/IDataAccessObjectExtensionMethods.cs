using System;
using System.Linq.Expressions;

namespace SelbeTia.Models.DB
{
	/// <summary>
	/// Provide convenient methods for IDataAccessObject.
	/// </summary>
	public static class IDataAccessObjectExtensionMethods
	{
		const string WrongExpressionMessage = "Wrong expression\n" + "should be called with expression like" + "\n() => PropertyName";
		const string WrongUnaryExpressionMessage = "Wrong unary expression\n" +  "should be called with expression like" + "\n() => PropertyName";
		/// <summary>
		/// Held through a WeakReference, so the owner must keep a strong reference to the
		/// connection or Connection may become null.
		/// </summary>
		static WeakReference _connectionReference = new WeakReference(null);

		/// <summary>
		/// All IDataAccessObject will share a DB connection ref(weakly), before use IDataAccessObject, must ensure that ref not null.
		/// </summary>
		/// <value>The connection.</value>
		public static SQLite.ISQLiteConnection Connection
		{
			get
			{
				return _connectionReference.Target as SQLite.ISQLiteConnection;
			}

			set
			{
				_connectionReference.Target = value;
			}
		}

		/// <summary>
		/// Create IDataAccessObject.
		/// </summary>
		/// <returns><c>true</c>, if success, <c>false</c> otherwise.</returns>
		/// <param name="dao">Dao.</param>
		public static bool Create(this IDataAccessObject dao)
		{
			var c = Connection;
			if (c != null)
			{
				// Locks on the connection object to serialize inserts. Save and Remove do not take
				// this lock.
				lock (c)
				{
					// Succeeds only when SQLite reports at least one inserted row.
					return c != null && c.Insert(dao) > 0;
				}
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Save the IDataAccessObject to local db.
		/// </summary>
		/// <returns><c>true</c>, if success, <c>false</c> otherwise.</returns>
		/// <param name="dao">Dao.</param>
		public static bool Save(this IDataAccessObject dao)
		{
			var c = Connection;
			// Returns false when no row matches the primary key, so an object never created is not
			// inserted.
			return c != null && c.Update(dao) > 0;
		}

		/// <summary>
		/// Remove the IDataAccessObject from local db.
		/// </summary>
		/// <returns><c>true</c>, if success, <c>false</c> otherwise.</returns>
		/// <param name="dao">Dao.</param>
		public static bool Remove(this IDataAccessObject dao)
		{
			var c = Connection;
			return c != null && c.Delete(dao) > 0;
		}

		/// <summary>
		/// Invokes the on main thread.
		/// It will dispatch the action into main thread.
		/// </summary>
		/// <param name="dao">Dao.</param>
		/// <param name="action">Action.</param>
		public static void InvokeOnMainThread(this IDataAccessObject dao, Action action)
		{
			EvdaFen.Threading.UIThreadDispatcher.Instance.InvokeOrEnqueueOnMainThread(action);
		}

		/// <summary>
		/// This method works like "Observation.Observe" in MonoTouch.Dialog, so that, we can not use "nameof" in this library,
		/// it accepts only expression in form: "target.GetPropertyNameFromExpression(() => target.PropertyName)"
		/// It only throws ArgumentException to indicate that the expression is uncompatible.
		/// </summary>
		/// <returns>The name from expression.</returns>
		/// <param name="target">This IDataAccessObject</param>
		/// <param name="expression">Lambda expression in form: "() => PropertyName"</param>
		/// <typeparam name="T">The 1st type parameter.</typeparam>
		public static string GetPropertyNameFromExpression<T>(
			this IDataAccessObject target,
			Expression<Func<T>> expression)
		{
			if (expression == null) {
				throw new ArgumentNullException("expression");
			}

			MemberExpression member = FindMemberExpression<T> (expression);
			if (member == null) {
				throw new ArgumentException(WrongExpressionMessage, "expression");
			}

			System.Reflection.PropertyInfo propertyInfo = member.Member 
				as System.Reflection.PropertyInfo;

			if (null == propertyInfo) {
				throw new ArgumentException(WrongExpressionMessage, "expression");
			}

			// This checks prevent open selection by calling this Observation.Observe() by another
			// class or form(It's from "MonoTouch.Dialog" orginally).
			if (null == propertyInfo.DeclaringType) {
				throw new ArgumentException(WrongExpressionMessage, "expression");
			}

			// The property must be declared on target's type or one of its bases. A null target
			// skips this check.
			if (null != target && !propertyInfo.DeclaringType.IsAssignableFrom(target.GetType())) {
				throw new ArgumentException(WrongExpressionMessage, "expression");
			}

			// Only instance properties. Besides, in instance method, it's not possible to use static property.
			if (propertyInfo.GetGetMethod(true).IsStatic) {
				throw new ArgumentException(WrongExpressionMessage, "expression");
			}

			return propertyInfo.Name;
		}

		static MemberExpression FindMemberExpression<T>(Expression<Func<T>> expression)
		{
			// Value-type properties boxed to T show up as a Convert UnaryExpression that wraps the
			// member access.
			if (expression.Body is UnaryExpression) {
				var unaryExpression = (UnaryExpression)expression.Body;

				// Expression type for value type is weird.
				MemberExpression member = unaryExpression.Operand
					as MemberExpression;

				if (null == member) {
					throw new ArgumentException(WrongUnaryExpressionMessage, "expression");
				}

				return member;
			}

			// Returns null for a body that is not a member access. The caller turns that into an
			// ArgumentException.
			return expression.Body as MemberExpression;
		}
	}
}
