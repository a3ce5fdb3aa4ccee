using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Creates each menu once on its own object under this one, shows it on Present and hides it when
/// it raises MenuClosed. A scene change destroys the menus, as loading a scene unloads the old
/// scene's menus; the next Present creates a fresh one.
/// </summary>
public class MenuManager : MonoBehaviour
{
    public enum Bar
    {
        CoinsBar,
        BadgesBar
    }

    public class MenuGetter
    {
        private readonly CommonMenu menu;

        public MenuGetter(CommonMenu menu)
        {
            this.menu = menu;
        }

        public CommonMenu GetMenu()
        {
            return menu;
        }
    }

    private readonly Dictionary<Type, MenuGetter> menus = new Dictionary<Type, MenuGetter>();
    private Dictionary<string, Dictionary<string, Dictionary<string, string>>> prefabLayouts;

    public static MenuManager Instance { get; private set; }

    public ZombiesCounter ZombiesCounter { get; private set; }

    private void Awake()
    {
        Instance = this;
        ZombiesCounter = new ZombiesCounter();
        Game.Instance.SceneControllerChanged += controller => DestroyMenus();
    }

    private void DestroyMenus()
    {
        foreach (var getter in menus.Values)
        {
            Destroy(getter.GetMenu().gameObject);
        }
        menus.Clear();
    }

    public void Present<T>(Action<T> initializer = null) where T : CommonMenu
    {
        MenuGetter getter = FindMenuGetter(typeof(T));
        if (getter == null)
        {
            T created = new GameObject(typeof(T).Name).AddComponent<T>();
            created.transform.SetParent(transform, false);
            created.MenuClosed += (menu, options) => menu.Hide();
            SetPrefabLayout(created);
            getter = new MenuGetter(created);
            menus[typeof(T)] = getter;
        }

        T menuToShow = (T)getter.GetMenu();
        if (initializer != null)
        {
            initializer(menuToShow);
        }
        menuToShow.Show();
    }

    /// <summary>
    /// What the menus' prefabs hold that their code reads (Resources/menus.json: menu, then "texts":
    /// field and its text, and "components": field and the component its object carries); the engine
    /// would deserialize it into the fields.
    /// </summary>
    private void SetPrefabLayout(CommonMenu menu)
    {
        if (prefabLayouts == null)
        {
            prefabLayouts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, string>>>>(Resources.Load<TextAsset>("menus").text);
        }

        Dictionary<string, Dictionary<string, string>> layout;
        if (!prefabLayouts.TryGetValue(menu.GetType().Name, out layout))
        {
            return;
        }
        Dictionary<string, string> entries;
        if (layout.TryGetValue("texts", out entries))
        {
            foreach (var text in entries)
            {
                ((Text)PrefabField(menu, text.Key)).text = text.Value;
            }
        }
        if (layout.TryGetValue("components", out entries))
        {
            foreach (var component in entries)
            {
                ((Component)PrefabField(menu, component.Key)).gameObject.AddComponent(Type.GetType(component.Value));
            }
        }
    }

    private static object PrefabField(CommonMenu menu, string name)
    {
        return menu.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(menu);
    }

    /// <summary>
    /// Null until a menu of this type has been presented.
    /// </summary>
    public MenuGetter FindMenuGetter(Type menuType)
    {
        MenuGetter getter;
        return menus.TryGetValue(menuType, out getter) ? getter : null;
    }

    /// <summary>
    /// The currency bars belong to the HUD, which has no stand-in; the request is logged.
    /// </summary>
    public void ShowBar(Bar bar, bool show)
    {
        Debug.Log(string.Format("MenuManager.ShowBar {0}: {1}", bar, show));
    }
}

/// <summary>
/// The battle's kill counter; GameController counts each killed unit.
/// </summary>
public class ZombiesCounter
{
    public int ZombiesKilled { get; set; }
}
