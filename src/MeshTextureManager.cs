/*
 * Keeps a list of zone textures, mirrors it as dropdown options and applies the chosen texture to
 * selected zones. Each texture's stored index equals its position in the list, both at Start and
 * when a texture is imported. Option i of the dropdown stands for textures[i]. The value
 * textures.Count, one past the last texture, marks a mixed selection: ChangeDropdownValueOnSelect
 * shows it when selected zones differ, and ChangeTextureOfZones ignores it. Start fills the
 * options and numbers the textures before it subscribes to value changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class MeshTextureManager : SingletonMonoBehaviour<MeshTextureManager>
{
    public List<ZoneMeshTexture> textures = new List<ZoneMeshTexture>();

    public TMP_Dropdown textureTypeDropdown;

    void Start()
    {
        AddTexturesToDropdown();
        InitilizeTextureDictionary();
        textureTypeDropdown.onValueChanged.AddListener(ChangeTextureOfZones);
    }

    /// <summary>
    /// Numbers textures by list order, so three textures get 0, 1 and 2; ChangeZoneTexture(zone,
    /// texture) uses these indices to look the texture up again.
    /// </summary>
    public void InitilizeTextureDictionary()
    {
        int i = 0;

        foreach (ZoneMeshTexture meshTexture in textures)
        {
            meshTexture.SetTextureIndex(i);
            i++;
        }
    }

    public void ChangeDropdownValueOnSelect()
    {
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        // Holds the texture shared by every selected zone seen so far, or null once they differ.
        ZoneMeshTexture firstZonesMeshTexture = null;

        foreach (var item in ZoneManager.instance.selectedZones)
        {
            // Textures are compared by textureName. For zones textured A, A, B, the first sets A,
            // the second matches, and the third falls to the else branch, ending with null. Any
            // zone without a mesh also ends the loop with null.
            if (firstZonesMeshTexture == null && item.zoneMesh != null)
            {
                firstZonesMeshTexture = item.zoneMesh.currentTexture;
            }
            else if (item.zoneMesh != null && firstZonesMeshTexture.textureName == item.zoneMesh.currentTexture.textureName)
            {
                firstZonesMeshTexture = item.zoneMesh.currentTexture;
            }
            else
            {
                firstZonesMeshTexture = null;
                break;
            }
        }

        if (firstZonesMeshTexture != null)
        {
            textureTypeDropdown.SetValueWithoutNotify(firstZonesMeshTexture.GetTextureIndex());
            textureTypeDropdown.RefreshShownValue();
        }
        else
        {
            // Shows the mixed value; SetValueWithoutNotify keeps ChangeTextureOfZones from firing
            // and retexturing the zones.
            textureTypeDropdown.SetValueWithoutNotify(textures.Count);
            textureTypeDropdown.RefreshShownValue();
        }
    }

    public void AddTexturesToDropdown()
    {
        if (textures.Count <= 0)
        {
            Debug.LogError("There are no textures added to list!!");
            return;
        }

        foreach (var texture in textures)
        {
            var optionData = new TMP_Dropdown.OptionData
            {
                text = texture.textureName,
                image = texture.sprite,
            };
            textureTypeDropdown.options.Add(optionData);
        }
    }

    public void AddImportedTexture(ZoneMeshTexture importedTexture)
    {
        if (importedTexture == null)
        {
            Debug.LogError("Cannot add a null texture.");
            return;
        }

        if (importedTexture.sprite == null)
        {
            Debug.LogError("Imported texture '" + importedTexture.textureName + "' does not have a sprite.");
            return;
        }

        // The index is set before Add, so it equals the new element's position in the list.
        importedTexture.SetTextureIndex(textures.Count);
        textures.Add(importedTexture);

        if (textureTypeDropdown == null)
        {
            Debug.LogWarning("Added imported texture '" + importedTexture.textureName + "' without a dropdown reference.");
            return;
        }

        var optionData = new TMP_Dropdown.OptionData
        {
            text = importedTexture.textureName,
            image = importedTexture.sprite,
        };

        textureTypeDropdown.options.Add(optionData);
        textureTypeDropdown.RefreshShownValue();
    }

    public void ChangeTextureOfZones(int value)
    {
        if (ZoneManager.instance.selectedZones.Count <= 0)
        {
            return;
        }

        // The mixed value is not a texture and would be out of range for the textures list.
        if (value == textures.Count)
        {
            Debug.Log("nothing to change!");
            return;
        }

        foreach (var item in ZoneManager.instance.selectedZones)
        {
            // Only closed zones are retextured; open ones keep their texture.
            if (item.isClosed)
            {
                item.zoneMesh.UpdateTexture(textures[value]);
            }
        }
    }

    public void ChangeZoneTexture(Zone zone)
    {
        // When the dropdown shows the mixed value, the zone keeps its current texture.
        if (textureTypeDropdown.value < textures.Count)
        {
            zone.zoneMesh.UpdateTexture(textures[textureTypeDropdown.value]);
        }
    }

    public void ChangeZoneTexture(Zone zone, ZoneMeshTexture texture)
    {
        // The texture is looked up again by its index, so the list entry at that position is the
        // one applied.
        zone.zoneMesh.UpdateTexture(textures[texture.GetTextureIndex()]);
    }
}

[System.Serializable]
public class ZoneMeshTexture
{
    public Sprite sprite;
    public string textureName;

    private int textureIndex;

    // Getter for textureIndex
    public int GetTextureIndex()
    {
        return textureIndex;
    }

    // Setter for textureIndex
    public void SetTextureIndex(int textureIndex)
    {
        this.textureIndex = textureIndex;
    }
}
