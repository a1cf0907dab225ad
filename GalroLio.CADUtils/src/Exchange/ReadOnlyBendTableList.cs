/*
 * Read-only view over a list; changes to the wrapped list still show through.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace GalroLio.CADUtils.Exchange
{
    // 只读折弯表
    public class ReadOnlyBendTableList<T> : ReadOnlyCollection<T>
    {
        public ReadOnlyBendTableList(IList<T> list) : base(list)
        {
        }
    }
}
