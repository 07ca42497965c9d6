
/*
 * A generic DataMatrix subclass that adds only a TDMRow type parameter.
 */
namespace EvdaFen.Net.Datamodel
{
	public class DataMatrix<TDMRow> : DataMatrix
	{
	}
}
