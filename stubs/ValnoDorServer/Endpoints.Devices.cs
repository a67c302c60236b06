// Stand-in for the ValnoDor server: device restriction (the company's EnableDeviceSecurity
// parameter) and its users' phones: the approved ones (User.Devices) and those waiting
// (DeviceRequests). A device's id is the user's id * 1000 plus its place in the user's list.
using System.Text.Json.Nodes;

namespace ValnoDorServer
{
    public static partial class Endpoints
    {
        static bool AdministersDevices(User me) => me.TeamOwner || me.AllowAdminCpDevice;

        static List<(long Id, string DeviceId, bool Enabled, string Description)> DevicesOf(ServerState state, User user) =>
            user.Devices.Select(d => (d, true, (string)null))
                .Concat(state.DeviceRequests.Where(r => r.UserId == user.Id && !user.Devices.Contains(r.DeviceId, StringComparer.OrdinalIgnoreCase))
                    .Select(r => (r.DeviceId, false, r.Description)))
                .DistinctBy(d => d.Item1.ToUpperInvariant())
                .Select((d, i) => (user.Id * 1000 + i, d.Item1, d.Item2,
                    state.DeviceDescriptions.TryGetValue($"{user.Id}|{d.Item1}", out var text) ? text : d.Item3 ?? ""))
                .ToList();

        static readonly Dictionary<string, Handler> DeviceHandlers = new()
        {
            ["GetSystemGroupParaJson"] = (state, session, body) => Table(new object[]
            {
                new Dictionary<string, object> { ["para_name"] = "EnableDeviceSecurity", ["para_value"] = state.FindCompany(session.CompanyCode).DeviceRestriction ? "True" : "False" },
            }),
            // p1 the parameter's name, p2 its value. Device administration comes with the Pro plan.
            ["SetSystemGroupParaJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersDevices(me)) return Refuse("-900", "No Admin Privileges");
                var company = state.FindCompany(session.CompanyCode);
                if (ServerState.PlanLevel(company.Plan) < 1) return Success(false, "Upgrade Required");
                if (Arg(body, 1) != "EnableDeviceSecurity") return Success(false, "Unknown Parameter");
                company.DeviceRestriction = string.Equals(Arg(body, 2), "true", StringComparison.OrdinalIgnoreCase);
                return Success(true);
            },
            // p1 the device type ("M", phones).
            ["GetUserDevicesJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersDevices(me)) return Refuse("-900", "No Admin Privileges");
                return Table(state.Users.Where(u => u.CompanyCode == me.CompanyCode).SelectMany(u => DevicesOf(state, u).Select(d => (object)new Dictionary<string, object>
                {
                    ["id"] = d.Id,
                    ["device_id"] = d.DeviceId,
                    ["description"] = d.Description,
                    ["device_type"] = "M",
                    ["mobile_type"] = "Android",
                    ["enabled"] = d.Enabled,
                    ["requested_date"] = "2026-03-01T09:00:00Z",
                    ["requested_by"] = u.Id,
                    ["username"] = u.UserName,
                    ["login_name"] = u.LoginName,
                    ["team_owner"] = u.TeamOwner,
                })));
            },
            // p1 the changed devices, as JSON text: id, device_id, device_type, description, enabled.
            ["UpdateUserDeviceLoginJson"] = (state, session, body) =>
            {
                var me = state.FindUser(session.UserId);
                if (!AdministersDevices(me)) return Refuse("-900", "No Admin Privileges");
                if (ServerState.PlanLevel(state.FindCompany(session.CompanyCode).Plan) < 1) return Success(false, "Upgrade Required");
                foreach (var d in JsonNode.Parse(Arg(body, 1) ?? "[]").AsArray())
                {
                    var user = state.Users.FirstOrDefault(u => u.Id == ((long?)d["id"] ?? 0) / 1000 && u.CompanyCode == me.CompanyCode && (me.TeamOwner || !u.TeamOwner));
                    var deviceId = (string)d["device_id"];
                    if (user == null || deviceId == null) continue;
                    state.DeviceDescriptions[$"{user.Id}|{deviceId}"] = (string)d["description"] ?? "";
                    user.Devices.RemoveAll(x => string.Equals(x, deviceId, StringComparison.OrdinalIgnoreCase));
                    if ((bool?)d["enabled"] == true) user.Devices.Add(deviceId);
                }
                return Success(true);
            },
        };
    }
}
