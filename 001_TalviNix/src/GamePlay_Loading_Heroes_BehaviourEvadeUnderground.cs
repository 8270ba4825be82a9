using HeroAttributes;
using TalviNix;
using UnityEngine;

namespace TalviNix
{
}
