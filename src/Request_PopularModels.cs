/*
 * Fetches popular models from a fixed endpoint with no payload and passes the parsed model list to
 * the sidebar. The request itself goes through ApiRequestSender.Request.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;



public class Request_PopularModels : ApiRequestSender
{
    public Sidebar Sidebar;

    public void RequestPopulerModels()
    {
        Request();
    }

    protected override string CreateJsonPayload()
    {
        return null;
    }

    protected override void OnRequestSuccess(string response)
    {
        Debug.Log(response);

        // JsonUtility fills public fields by name, so the JSON keys must match the PopularModels
        // and ModelData field names.
        PopularModels popularModels =  JsonUtility.FromJson<PopularModels>(response);
        Debug.Log(popularModels);

        // The sidebar receives only the data list, not the status or message.
        Sidebar.FillSideBar(popularModels.data);
    }

    protected override void OnRequestError(string response)
    {
        Debug.Log(response);
    }
}
