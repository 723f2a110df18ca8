/*
 * A lazily created singleton that owns the weighing client, the warning client and a 100-entry
 * window over the warning reason history. The constructor builds the weighing client from
 * SysParam's bin counts and keeps them bound. It then connects both clients' object ids to the
 * configured server endpoint. Item and ingredient colours are assigned now and again whenever the
 * items are reset.
 */
using System;
using System.Linq;
using LANROTEC.OBJComponents.Client;
using FObjBase;
using Misc;
using LANROTEC.Weight.Client;
using LANROTEC.OBJComponents.IService;
using LANROTEC.OBJComponents.Common;
using System.Windows;

namespace LANROTEC.Weight.UI.Client
{
	public class TDGage
	{
		public WeightSystemClient mWeighterCsService;
		public WarningServiceClient mWarningService;
        public BufferWindow<LanrotecData_WarningHistory> mWarningReasonWindow;
        SysParam sysparam;

		public TDGage()
		{
			sysparam = SysParam.Current;
            mWeighterCsService = new WeightSystemClient(sysparam.BinCnts);
			// Keeps the client's BinCnts tied to the saved setting after construction, not only at
			// creation.
			Misc.BindingOperations.SetBinding(mWeighterCsService, "BinCnts", sysparam, "BinCnts");
			mWarningService = new WarningServiceClient(LANROTEC.Weight.OBJ_INTERFACE.OBJ_INTERFACE.WARNING_OBJ_ID);

			FObjSys.Current.Connect_to_Another_OBJSys(sysparam.ServerEP,
				mWeighterCsService.GetIDs()
				);
			FObjSys.Current.Connect_to_Another_OBJSys(sysparam.ServerEP,
				mWarningService.GetIDs()
				);
			mWeighterCsService.ResetItemsEvent += MWeighterCsService_ResetItemsEvent;
			// Called once directly so the items that exist now get colours before any reset
			// happens.
			MWeighterCsService_ResetItemsEvent();
            mWarningReasonWindow = new BufferWindow<LanrotecData_WarningHistory>(mWarningService.ReasonList, 100);
        }

		private void MWeighterCsService_ResetItemsEvent()
		{
			foreach (var item in mWeighterCsService.Items)
			{
				// Colours are looked up by item Number, and an ingredient's colour by its index
				// within that item.
				item.Color = WeighterColorDB.GetSelf(item.Number);
				for (int i = 0; i < item.Ingredients.Count(); i++)
				{
					item.Ingredients[i].Color = WeighterColorDB.GetItem(item.Number, i);
				}
			}
		}

		#region singleton
		private static TDGage current;
		public static TDGage Current
		{
			get
			{
				if (current == null)
				{
					current = new TDGage();
				}
				return current;
			}
		}
		#endregion
	}
}
