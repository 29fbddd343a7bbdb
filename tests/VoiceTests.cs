using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>
/// Voice chat: what a remote client says reaches the host's copy of its player and the Steam layer
/// plays it.
/// </summary>
public class VoiceTests : IDisposable
{
    /// <summary>MilkNetworkManager's voice message.</summary>
    private const short VoiceMsg = MsgType.Highest + 4;

    public void Dispose()
    {
        OnlineScene.Stop();
    }

    [Fact]
    public void VoiceFromARemoteClientPlaysOnItsPlayerUnlessMutedAtTheVoiceLevel()
    {
        NetworkTests.StartOnline();
        MilkNetworkManager manager = NetworkTests.HostSession();
        OnlineScene.Loopback remote = OnlineScene.JoinRemoteClient();
        MilkNetworkPlayerBehaviour player = manager.GetPlayerFromSlot(1);
        OnlineScene.SendRemoteGamer(remote, player, "76561197960287930");
        // Samples run from -32000 up to 31916 in steps of 29, staying inside the short range.
        short[] pcm = Enumerable.Range(0, 2205).Select(i => (short)(i * 29 - 32000)).ToArray();
        byte[] data = new byte[pcm.Length * 2];
        // Two bytes per sample, copied in machine byte order.
        Buffer.BlockCopy(pcm, 0, data, 0, data.Length);
        var voice = new VoiceMessage { Slot = player.slot, VoiceData = data, Length = data.Length };

        // Muted at the voice level, the message must be dropped: no talking and no audio source.
        player.SetMute(MilkNetworkPlayerBehaviour.MuteLevels.Voice);
        remote.SendByChannel(VoiceMsg, voice, MilkNetworkManager.VoiceChannel);
        TestGame.Step(3);

        Assert.False(player.IsTalking);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<AudioSource>());

        player.SetMute(MilkNetworkPlayerBehaviour.MuteLevels.None);
        remote.SendByChannel(VoiceMsg, voice, MilkNetworkManager.VoiceChannel);
        TestGame.StepUntil(() => player.IsTalking);

        AudioSource source = Assert.Single(UnityEngine.Object.FindObjectsOfType<AudioSource>());
        Assert.True(source.isPlaying);
        float[] played = new float[source.clip.samples];
        source.clip.GetData(played, 0);
        // Each played sample is the short divided by 32768.
        Assert.Equal(pcm.Select(s => s / 32768f), played);
    }
}
