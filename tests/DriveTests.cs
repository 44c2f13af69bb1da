using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class DriveTests
{
	readonly ITestOutputHelper _out;
	public DriveTests(ITestOutputHelper output) { _out = output; }

	static GameHarness ReturningPlayer()
	{
		string folder = Path.Combine(Path.GetTempPath(), "racing-game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "playerprefs.txt"), "TUTORIAL_COMPLETED\ti\t1\n");
		var game = new GameHarness(folder);
		game.Wait(2f);
		return game;
	}

	[Fact]
	public void Explore()
	{
		using (GameHarness game = ReturningPlayer())
		{
			game.Click("PlayButton");
			game.Wait(1f);
			game.Click("StartRaceButton");
			for (int i = 0; i < 100 && game.ScreenName != "HUDScreen"; i++) game.Wait(0.2f);
			Player p = GameManager.Instance.player;
			VehiclePhysics vp = p.GetComponent<VehiclePhysics>();
			Func<string> st = () => $"t={Time.time:F1} pos={p.transform.position} v={vp.Rigidbody.velocity.magnitude:F1} boost={vp.BoostAmount:F2} active={vp.BoostActive} steer={vp.InputSteering} mode={vp.SteeringMode} health={vp.VehicleDamage.Health} lane? ";
			VehicleProxy bot = null;
			for (int i = 0; i < 200 && bot == null; i++) { game.Wait(0.1f); bot = UnityEngine.Object.FindObjectsOfType<VehicleProxy>().FirstOrDefault(x => x.proxyName == "BotRacer" && x.Mode == VehicleProxy.ProxyMode.Physics); }
			_out.WriteLine("bot " + bot.Distance + " lane " + bot.Lane + " mode " + bot.Mode + " player " + GameManager.Instance.PlayerProxy.Distance+ " lane " + GameManager.Instance.PlayerProxy.Lane);
			VehiclePhysics bp = bot.VehiclePhysics;
			vp.SetPosition(bp.transform.position - bp.transform.forward * 6f);
			vp.SetForward(bp.transform.forward);
			vp.Rigidbody.velocity = bp.Rigidbody.velocity + bp.transform.forward * 15f;
			game.Click("UpgradeBoostButton");
			Input.SetKey(KeyCode.W, true);
						for (int i = 0; i < 80; i++) { game.Wait(0.1f); _out.WriteLine(st() + " bot " + bot.Distance + " " + bot.Mode + " bp=" + (bot.VehiclePhysics != null ? bot.VehiclePhysics.transform.position + " bv=" + bot.VehiclePhysics.Rigidbody.velocity : "") + " bh=" + (bot.VehiclePhysics != null ? bot.VehiclePhysics.VehicleDamage.Health : -1) + " ts=" + Time.timeScale); }
			foreach (var k in new[] { "PLAYER_BOOST_AMOUNT", "PLAYER_BOOST_VISIBLE", "PLAYER_MISSILE_AMOUNT", "PLAYER_MISSILE_VISIBLE", "UPGRADE_BOOST_COST", "CASH_BONUS" })
				_out.WriteLine(k + "=" + Transient.GetFloat(k) + " " + Transient.GetBool(k));
			_out.WriteLine(string.Join("\n", game.Labels().Select(l => l.Key + ": " + l.Value)));
			_out.WriteLine(string.Join(",", UnityEngine.Object.FindObjectsOfType<VehicleProxy>().Select(x => x.proxyName + "@" + x.Distance + ":" + x.Mode)));
		}
	}
}
