/*
 * Stores a per-object access type, and the player who set it, in the object's ZDO, and turns that
 * setting into an access answer for a given ward. Changes are sent as an RPC whose handler writes
 * both values.
 */
using UnityEngine;

namespace DormeVia.Access;

internal class WardAccessHandler : MonoBehaviour
{
	private const string OwnerZdoKey = "ward_owner_id";
	private const string AccessTypeZdoKey = "ward_access_type";
	private const string SetAccessTypeRpc = "SetAccessTypeRpc";
	
	public bool canChangeAccessType { get; private set; }

	private ZNetView _netView;

	private void Awake()
	{
		_netView = GetComponentInParent<ZNetView>();
	}

	private void Start()
	{
		// The flag must be set before Start runs; AwakePatches sets it right after AddComponent.
		// Objects that can't change their type never register the RPC.
		if (canChangeAccessType && _netView != null && _netView.IsValid())
		{
			_netView.Register<long, int>(SetAccessTypeRpc, OnSetAccessTypeRpc);
		}
	}
	
	public void SetCanChangeAccessType(bool value)
	{
		canChangeAccessType = value;
	}
	
	public AccessType GetAccessType(PrivateArea privateArea)
	{
		// The stored type counts only while the ward's creator matches the stored owner. For
		// example, if another player's ward now covers the object, the two differ and WardAccess
		// is returned.
		return privateArea.m_piece.GetCreator() == GetLastOwner() ? (AccessType)_netView.GetZDO().GetInt(AccessTypeZdoKey, default) : AccessType.WardAccess;
	}
	
	public long GetLastOwner()
	{
		return _netView.GetZDO().GetLong(OwnerZdoKey);
	}
	
	public bool HaveLocalAccess(PrivateArea privateArea)
	{
		if (privateArea == null) return true;
		
		switch (GetAccessType(privateArea))
		{
			case AccessType.OwnerOnly:
				return privateArea.m_piece.IsCreator();
			case AccessType.Everyone:
				return true;
		}

		return privateArea.HaveLocalAccess();
	}

	public void SetAccessType(long playerId, AccessType accessType)
	{
		if (!canChangeAccessType) return;
		
		_netView.InvokeRPC(SetAccessTypeRpc, playerId, (int) accessType);
	}
	
	private void OnSetAccessTypeRpc(long sender, long playerId, int accessType)
	{
		_netView.GetZDO().Set(OwnerZdoKey, playerId);
		_netView.GetZDO().Set(AccessTypeZdoKey, accessType);
	}
}
