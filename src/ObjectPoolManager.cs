using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reuses copies of prefabs: DestroyPooled hides a copy made by CreatePooled and keeps it, and the
/// next CreatePooled of the same prefab hands it out again. Other objects are destroyed.
/// </summary>
public static class ObjectPoolManager
{
	private static Dictionary<GameObject, GameObject>		_prefabOf	= new Dictionary<GameObject, GameObject>();
	private static Dictionary<GameObject, List<GameObject>>	_free		= new Dictionary<GameObject, List<GameObject>>();

	public static GameObject CreatePooled(GameObject _prefab, Vector3 _pos, Quaternion _rot)
	{
		GameObject _obj = null;
		List<GameObject> _list;
		if (_free.TryGetValue(_prefab, out _list))
		{
			// Copies destroyed with their scene equal null and are dropped.
			while (_obj == null && _list.Count > 0)
			{
				_obj = _list[_list.Count - 1];
				_list.RemoveAt(_list.Count - 1);
			}
		}

		if (_obj == null)
		{
			_obj = Object.Instantiate(_prefab);
			_prefabOf[_obj] = _prefab;
		}

		_obj.transform.position = _pos;
		_obj.transform.rotation = _rot;
		_obj.SetActive(true);
		return _obj;
	}

	public static void DestroyPooled(GameObject _obj)
	{
		GameObject _prefab;
		if (!_prefabOf.TryGetValue(_obj, out _prefab))
		{
			Object.Destroy(_obj);
			return;
		}

		_obj.SetActive(false);
		List<GameObject> _list;
		if (!_free.TryGetValue(_prefab, out _list))
		{
			_free[_prefab] = _list = new List<GameObject>();
		}
		if (!_list.Contains(_obj))
		{
			_list.Add(_obj);
		}
	}
}
