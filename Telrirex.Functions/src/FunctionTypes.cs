/*
 * Sorts functions into fourteen kinds, and the numbers follow declaration order as the comments
 * show, so inserting a member renumbers every later one.
 */
using System.Reflection;

namespace Telrirex.Functions
{
	[Obfuscation(Exclude = true)]
	internal enum FunctionTypes
	{
		DataQuery,	//0
		Drop,		//1
		Lookup,		//2
		Picture,	//3
		Utility,		//4
		WebServiceQuery,	//5
		Table,  	//6
		DropSnippet,  //7
		Binary,		//8
		Budget,		//9
		Experimental,	//10
		DataVerity,	//11
		BelroTiaCommand,	//12
		CheatSheet	//13
	}

}
