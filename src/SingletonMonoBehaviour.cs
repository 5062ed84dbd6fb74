/*
 * Gives each subclass T one shared instance. Instance looks up the scene on first use and logs if
 * none is found. Create builds a new object only when none is cached. Awake removes duplicate
 * components, and OnDestroy clears the cache so the next Instance call searches again.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // シーン上からアタッチされているインスタンスを探す
                var type = typeof(T);
                // FindObjectOfType skips inactive objects, so an instance on an inactive object is
                // not found.
                instance = (T)FindObjectOfType(type);

                if (instance == null)
                {
                    Debug.Log("<color=red>" + type + " をアタッチしているGameObjectはありません</color>");
                }
            }

            return instance;
        }
    }

    /// <summary>
    /// Checks only the cached field without searching, so it is false until Instance, Create or
    /// Awake has set it.
    /// </summary>
    public static bool IsValidInstance
    {
        get
        {
            if (instance != null)
            {
                return true;
            }

            return false;
        }
    }

    public static void Create(string Name, Transform Parent = null)
    {
        if (instance != null)
        {
            // 既に存在している場合は、作らない
            return;
        }

        GameObject Obj = new GameObject(Name);
        Obj.transform.SetParent(Parent, false);
        instance = Obj.AddComponent<T>();
        // SendMessage reaches the protected OnCreate of T by name, after AddComponent has already
        // run Awake.
        instance.SendMessage("OnCreate");
    }

    protected virtual void Awake()
    {
        // インスタンスが自身以外の場合、早期リターンして処理を中断
        if (this != Instance)
        {
            // 他のシングルトンで参照している可能性があるためnullにならないよう
            // オブジェクトは削除せず、コンポーネントのみ破棄する
            Destroy(this);
            Debug.LogError(
                typeof(T) +
                " は既に他のGameObjectにアタッチされているため、コンポーネントを破棄しました." +
                " アタッチされているGameObjectは " + Instance.gameObject.name + " です.");
            return;
        }
    }

    protected virtual void OnDestroy()
    {
        // A duplicate being destroyed leaves the real instance cached.
        if (instance == this)
        {
            instance = null;
        }
    }

    // Create()で生成したときに呼ばれる
    protected virtual void OnCreate()
    {
    }
}
