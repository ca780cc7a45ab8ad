using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

public class OldAppProductTests
{
    readonly ITestOutputHelper output;
    public OldAppProductTests(ITestOutputHelper output) { this.output = output; }

    static void PressTile(string code)
    {
        var tile = UnityEngine.Object.FindObjectsByType<CatalogModel>(FindObjectsSortMode.None).First(t => t.isActiveAndEnabled && t.modelName == code);
        ExecuteEvents.Execute(tile.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
    }

    static string At(float x, float z)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(new Vector3(x, 0.2f, z));
        return string.Format(CultureInfo.InvariantCulture, "mouse {0:0.#} {1:0.#}", p.x, p.y);
    }

    static string Products() => string.Join(" ", OldAppScene.Get<ProductManager>().loadedModels.Select(m =>
        $"{m.name}{(m.activeSelf ? "" : "(off)")}@{m.transform.position.x:0.##},{m.transform.position.z:0.##}/{m.transform.eulerAngles.y:0}"))
        + " sel=" + string.Join(",", OldAppScene.Get<ObjectSelectionCommander>().selectedObjects.Select(o => o.name))
        + " cost=" + OldAppScene.Get<NewUIController>().totalEquipmentCostText.text;

    static string Zones() => string.Join(" ", UnityEngine.Object.FindObjectsByType<SafeZone>(FindObjectsSortMode.None)
        .Where(z => z.transform.position.y > -50).Select(z => $"{z.transform.root.name}:{z.collisionCount}:{z.GetComponent<Renderer>().materials[0].color}"));

    [Fact]
    public void Explore()
    {
        string log = OldAppScene.SignedIn();
        output.WriteLine(log);
        output.WriteLine(Harness.Run("click productCatalogButton", "wait 1"));
        PressTile("SW-101");
        output.WriteLine(Harness.Run("frames 1", "click downloadProductButton", "wait 3"));
        output.WriteLine(Harness.Run("click productCatalogButton", "wait 1"));
        PressTile("SL-201");
        output.WriteLine(Harness.Run("frames 1", "click downloadProductButton", "wait 3"));
        output.WriteLine(Products());
        output.WriteLine(Zones());
        output.WriteLine(Harness.Run("click editModeButton", "wait 0.5", At(0, 0), "down", "up", "wait 0.5"));
        output.WriteLine(Products());
        output.WriteLine(Harness.Run(At(0.8f, 0), "down", At(1.5f, 0), At(4f, 0), At(8f, 0), "up", "wait 0.5"));
        output.WriteLine(Products());
        output.WriteLine(Zones());
        output.WriteLine(Harness.Run("click safeZonesButton") + Camera.main.cullingMask);
        output.WriteLine(Harness.Run("click safeZonesButton") + Camera.main.cullingMask);
        output.WriteLine(Harness.Run("click photoModeButton", "wait 0.5", "dump"));
        output.WriteLine(Harness.Run("click editModeButton", "wait 0.5", "click photoModeButton", "wait 0.5", "key P", "wait 0.5", "key P", "wait 0.5", "dump"));
        output.WriteLine(Harness.Run("click deletePictureButton", "wait 0.5", "dump"));
        output.WriteLine(string.Join(",", OldAppScene.Get<ScreenShotting>().screenshotDatas.Select(d => d.Length)));
    }
}
