/*
 * Passes buffer clearing and size queries to the BufferPSIG instance selected by the local flag.
 */
using System;
using ConnectionUtils;

namespace DALDataObjectEspecificos {

	public class DALDatosSistema
	{
		public void BorrarBuffer(String pOrigen, Boolean pEslocal) {
			// Only entries for the given origin are passed for removal.
			BufferPSIG.Instance(pEslocal,true).BorrarBuffer(pOrigen);
		}

		public Int64 GetBufferSize(Boolean pEsLocal) {
			return BufferPSIG.Instance(pEsLocal,true).GetBufferSize();
		}
	}
}
