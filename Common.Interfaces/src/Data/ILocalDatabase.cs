/*
 * An IDatabase whose client selection delegate can be set from outside.
 */
using System;
namespace Common.Interfaces.Data
{
	public interface ILocalDatabase : IDatabase
	{
		Func<bool> SelectClientAction { get; set; }
	}
}
