/*
 * Holds one item that carries a list of PodInfoDTOListItem entries.
 */
using System;
using System.Collections.Generic;

namespace MIROVIA.Services.LY.Model
{
    public class TrackBodyItem
    {
        public List<PodInfoDTOListItem> podInfoDTOList { get; set; }
    }
}
