global using HarmonyLib;
global using UnityEngine;
